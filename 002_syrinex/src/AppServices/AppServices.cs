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
    }
}
