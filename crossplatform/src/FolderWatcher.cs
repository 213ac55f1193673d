/// <summary>
/// Folds change activity in the folders of every repository known to the ChunkBuffer into one
/// ChangeDetected event with empty arguments. WatchRepoFolders collects each repository folder that
/// has a browsable path the platform can watch. For each one it first asks the platform to start a
/// native monitor, and only when that fails does it create a recursive FileSystemWatcher on names
/// and last writes, keeping it in a list. On UWP, folders outside the repository parent folder get
/// an extra monitor request. Watcher errors are ignored, and Dispose stops, unhooks and disposes
/// only the fallback watchers.
/// </summary>
internal class FolderWatcher : System.IDisposable
{
    private ChunkBuffer buffer;

    private System.IO.FileSystemWatcher watcher;

    private System.Collections.Generic.List<System.IO.FileSystemWatcher> watchers =
        new System.Collections.Generic.List<System.IO.FileSystemWatcher>();

    internal event System.EventHandler<System.EventArgs> ChangeDetected;

    internal FolderWatcher(ChunkBuffer chunkBuffer)
    {
        this.buffer = chunkBuffer;
    }

    internal void WatchRepoFolders()
    {
        var folderPaths = new System.Collections.Generic.List<string>();
        foreach (long item in this.buffer.GetRepoIds())
        {
            var folder = this.buffer.GetRepositoryFolder(item);
            var folderPath = default(string);
            if (folder != null && folder.TryGetPathForBrowsing(out folderPath) &&
                syrinex.platform.PlatformSupport.CanWatchFolder(folderPath))
            {
                folderPaths.Add(folderPath);
            }
        }

        foreach (string repoFolderPath in folderPaths)
        {
            string repoParentFolder = syrinex.platform.PlatformSupport.RepoParentFolder;
            if (!syrinex.platform.PlatformSupport.StartFolderMonitor(repoFolderPath,
                    new System.Action(this.OnMonitorChanged)))
            {
                // Every fallback watcher is kept so that Dispose releases all of them.
                this.watcher = new System.IO.FileSystemWatcher();
                this.watchers.Add(this.watcher);
                this.watcher.Path = repoFolderPath;
                this.watcher.IncludeSubdirectories = true;
                this.watcher.NotifyFilter = (System.IO.NotifyFilters.DirectoryName | System.IO.NotifyFilters.FileName |
                                             System.IO.NotifyFilters.LastWrite);
                this.watcher.Deleted += new System.IO.FileSystemEventHandler(this.OnDeleted);
                this.watcher.Created += new System.IO.FileSystemEventHandler(this.OnCreated);
                this.watcher.Changed += new System.IO.FileSystemEventHandler(this.OnChanged);
                this.watcher.Renamed += new System.IO.RenamedEventHandler(this.OnRenamed);
                this.watcher.Error += new System.IO.ErrorEventHandler(this.OnError);
                this.watcher.EnableRaisingEvents = true;
            }

            if (syrinex.platform.PlatformSupport.CurrentPlatformKind ==
                syrinex.platform.PlatformKind.UWP && !repoFolderPath.StartsWith(repoParentFolder))
            {
                syrinex.platform.PlatformSupport.StartFolderMonitor(repoFolderPath,
                    new System.Action(this.OnMonitorChanged));
            }
        }
    }

    private void OnMonitorChanged()
    {
        this.ChangeDetected?.Invoke(this, System.EventArgs.Empty);
    }

    private void OnCreated(object sender, System.IO.FileSystemEventArgs e)
    {
        this.ChangeDetected?.Invoke(this, System.EventArgs.Empty);
    }

    private void OnRenamed(object sender, System.IO.RenamedEventArgs e)
    {
        this.ChangeDetected?.Invoke(this, System.EventArgs.Empty);
    }

    private void OnDeleted(object sender, System.IO.FileSystemEventArgs e)
    {
        this.ChangeDetected?.Invoke(this, System.EventArgs.Empty);
    }

    private void OnChanged(object sender, System.IO.FileSystemEventArgs e)
    {
        this.ChangeDetected?.Invoke(this, System.EventArgs.Empty);
    }

    private void OnError(object sender, System.IO.ErrorEventArgs e)
    {
    }

    public void Dispose()
    {
        foreach (var currentWatcher in this.watchers)
        {
            currentWatcher.EnableRaisingEvents = false;
            currentWatcher.Deleted -= new System.IO.FileSystemEventHandler(this.OnDeleted);
            currentWatcher.Created -= new System.IO.FileSystemEventHandler(this.OnCreated);
            currentWatcher.Changed -= new System.IO.FileSystemEventHandler(this.OnChanged);
            currentWatcher.Renamed -= new System.IO.RenamedEventHandler(this.OnRenamed);
            currentWatcher.Error -= new System.IO.ErrorEventHandler(this.OnError);
            currentWatcher.Dispose();
        }
        this.watchers.Clear();
    }
}
