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
        internal static LicenseRefresher LicenseRefresher { get; set; }
        internal static PageCacheManager PageCache { get; set; }
        internal static DeviceSync DeviceSync { get; set; }
        internal static DeviceList DeviceList { get; set; }
        internal static LogArchiver Logging { get; set; }
        internal static SyncStateTracker ConnectionManager { get; set; }
        internal static SvgIconCache FileSystem { get; set; }
        internal static SyncWorker SyncManager { get; set; }
        internal static HistoryLoader SyncScheduler { get; set; }
        internal static TransferQueue TransferQueue { get; set; }
    }
}
