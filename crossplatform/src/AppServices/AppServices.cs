using System;
using System.IO;
using syrinex.logger;
using syrinex.platform;
using syrinex.util.common;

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
        internal static CertificateManager Certificates { get; set; }

        /// <summary>The folder of the current data version under the local app data (the one DatabaseMigrator fills).</summary>
        private const string DataFolderName = "2026.2025-12-07-1";

        /// <summary>
        /// Builds the program's modules over the platform's database and folders, sets them here and hands on to
        /// afterBuild. accountGuid is the signed-in account's guid that waits in the local settings (the note); the
        /// preferences take it as SessionSetup gives it at sign-in.
        /// </summary>
        internal static void BuildModules(Action afterBuild, string accountGuid)
        {
            PageCache = new PageCacheManager();
            DeviceSync = new DeviceSync();
            TransferQueue = new TransferQueue();
            ConnectionManager = new SyncStateTracker();
            LicenseRefresher = new LicenseRefresher();
            FileSystem = new SvgIconCache();
            SyncManager = new SyncWorker();
            // The parts that need no file index start here: the icon download and the log mirror (its address a
            // local setting; none, no mirror).
            ThreadUtils.StartBackgroundThread(nameof(SvgIconCache), FileSystem.RefreshIcons);
            LogSender.LOG_ADDRESS = LocalSettingsStore.GetLogAddress();
            if (LogSender.LOG_ADDRESS != null)
            {
                LogSender.SetDestination(LogSender.LOG_ADDRESS);
            }

            string dataFolder = Path.Combine(PlatformSupport.LocalAppDataFolder, DataFolderName);
            Directory.CreateDirectory(dataFolder);
            var fileIndex = new VfsStorage(PlatformSupport.Database, dataFolder);
            var preferences = new DbBackedSettings(fileIndex);
            if (accountGuid != null)
            {
                SessionSetup.ApplyTo(preferences, accountGuid, preferences.SyrinexUserId);
            }
            FolderLocator = new ChunkBuffer(fileIndex);
            FolderLocator.Refresh();
            DeviceList = new DeviceList(fileIndex);
            Logging = new LogArchiver(preferences);
            SyncScheduler = new HistoryLoader(fileIndex, preferences);
            FileIndex = fileIndex;
            Preferences = preferences;
            // The parts over the file index and the preferences: log archiving, the certificate request's stored
            // state, the router's port mapping, and the sync engine.
            ThreadUtils.StartBackgroundThread(nameof(LogArchiver), Logging.RunMaintenanceLoop);
            Certificates = new CertificateManager();
            ThreadUtils.StartBackgroundThread(nameof(UpnpManager), new UpnpManager(preferences, new ListenPortFinder()).RunRefreshLoop);
            SyncManager.Start(fileIndex, FolderLocator, preferences, new LocalFolderTransfer());

            afterBuild();
        }

        /// <summary>
        /// Clears the password-reset token, the one piece of password data the program keeps, on every launch.
        /// </summary>
        internal static void ClearPasswordData()
        {
            if (Preferences != null)
            {
                Preferences.ResetToken = null;
            }
        }
    }
}
