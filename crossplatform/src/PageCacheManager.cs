using System.Collections.Generic;

/// <summary>
/// The status messages the status page shows (AppServices.PageCache), newest of a kind last, and the kinds the user has
/// dismissed. Held in memory for the life of the process.
/// </summary>
internal class PageCacheManager
{
    internal class StatusMessage
    {
        public ChangeKind State;
        public long Sequence;
        public string Title;
        public string Path;
    }

    private readonly object syncRoot = new object();
    private readonly List<StatusMessage> pages = new List<StatusMessage>();
    private readonly HashSet<ChangeKind> dismissed = new HashSet<ChangeKind>();
    private long sequence;

    /// <summary>
    /// Adds a message of a kind; a new message of a dismissed kind shows again. Path is the text, one row per line.
    /// </summary>
    internal void Add(ChangeKind state, string title, string path)
    {
        lock (syncRoot)
        {
            pages.Add(new StatusMessage { State = state, Sequence = ++sequence, Title = title, Path = path });
            dismissed.Remove(state);
        }
    }

    internal List<StatusMessage> GetPages()
    {
        lock (syncRoot)
        {
            return new List<StatusMessage>(pages);
        }
    }

    internal bool IsDismissed(ChangeKind state)
    {
        lock (syncRoot)
        {
            return dismissed.Contains(state);
        }
    }

    internal void MarkDismissed(ChangeKind state)
    {
        lock (syncRoot)
        {
            dismissed.Add(state);
        }
    }
}
