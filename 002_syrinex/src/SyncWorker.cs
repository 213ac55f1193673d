using System;
using System.Collections.Generic;

/// <summary>
/// The running sync as the pages and the file list see it (AppServices.SyncManager, FolderLoader's listing
/// provider): it tells when the repositories' catalogue changed, hands the file list the entries it has taken in and
/// not yet written to the file index, and takes a settings change or a stop. The engine behind it (folder watch and
/// scan, transfers) is a later part; until it runs there is nothing taken in, nothing to stop and no change to tell.
/// </summary>
internal class SyncWorker
{
    internal event EventHandler<EventArgs> NetworkCatalogChanged;

    /// <summary>The entries of the files of a folder not yet in the index, deleted ones included.</summary>
    internal (List<TransferRecord>, List<IndexedRecord>) GetEntriesWithDeletions(long folderId)
    {
        return (new List<TransferRecord>(), new List<IndexedRecord>());
    }

    /// <summary>A file's entries and extents not yet in the index, without its deletions.</summary>
    internal (List<TransferRecord>, List<IndexedRecord>) GetEntriesWithoutDeletions(long pathId)
    {
        return (new List<TransferRecord>(), new List<IndexedRecord>());
    }

    /// <summary>The user's sync settings (the scan interval) changed.</summary>
    internal void refreshResultSettings()
    {
    }

    /// <summary>The repositories changed: the running pass stops.</summary>
    internal void Stop()
    {
    }
}
