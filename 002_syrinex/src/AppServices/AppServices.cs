namespace AppServices
{
    /// <summary>
    /// The composition root: the start (BuildModules) creates the shared objects and sets them here.
    /// </summary>
    internal static class AppServices
    {
        internal static DbBackedSettings Preferences { get; set; }
        internal static VfsStorage FileIndex { get; set; }
        internal static ChunkBuffer FolderLocator { get; set; }
        internal static SvgIconCache FileSystem { get; set; }
        internal static SyncWorker SyncManager { get; set; }
        internal static HistoryLoader SyncScheduler { get; set; }
        internal static TransferQueue TransferQueue { get; set; }
    }
}
