using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using syrinex.platform;
using syrinex.util.common;
using syrinex.vfs;

/// <summary>
/// The running sync as the pages and the file list see it (AppServices.SyncManager, FolderLoader's listing
/// provider): it tells when the repositories' catalogue changed, hands the file list the entries it has taken in and
/// not yet written to the file index, and takes a settings change or a stop. Start (BuildModules, once the file index
/// is built) runs the engine: the repository folders are watched (FolderWatcher), each enabled repository's changes
/// are mirrored into its open segment (DirectoryScanJob), and a pass scans and re-hashes the repositories
/// (FolderScanner, ChunkRepairer) and hands their pending uploads to ChunkUploader. The passes write straight into the
/// segment databases, so there are no entries held back for the file list.
/// </summary>
internal class SyncWorker : ICommandRunner
{
    internal event EventHandler<EventArgs> NetworkCatalogChanged;

    private readonly AutoResetEvent wake = new AutoResetEvent(false);
    private readonly Dictionary<long, FileStoreRepository> openStores = new Dictionary<long, FileStoreRepository>();
    private VfsStorage index;
    private ChunkBuffer folders;
    private DbBackedSettings preferences;
    private ITransferHandler transferHandler;
    private TempFolderManager transferFiles;
    private FolderWatcher watcher;
    private int? scanInterval;
    private volatile bool stopRequested;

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

    /// <summary>
    /// Starts the engine: a pass now, then one whenever a watched folder changes, the repositories change (Stop) or
    /// the scan interval (seconds; none when unset) passes, until the session ends.
    /// </summary>
    internal void Start(VfsStorage fileIndex, ChunkBuffer folderLocator, DbBackedSettings settings, ITransferHandler handler)
    {
        index = fileIndex;
        folders = folderLocator;
        preferences = settings;
        transferHandler = handler;
        // The files transfers are written into: emptied at every start, before the first transfer may use one.
        VfsFolder transferFolder = new VfsDefaultFolderImpl(0, new DirectoryInfo(Path.Combine(PlatformSupport.LocalAppDataFolder, "transfers")));
        transferFolder.CreateEmptyDir();
        transferFiles = new TempFolderManager(transferFolder);
        transferFiles.PurgeStorage();
        watcher = new FolderWatcher(folders);
        watcher.ChangeDetected += (sender, e) => wake.Set();
        watcher.WatchRepoFolders();
        AppServices.AppServices.ConnectionManager.StateChanged += (sender, e) => wake.Set();
        refreshResultSettings();
        ThreadUtils.StartBackgroundThread(nameof(SyncWorker), RunPasses);
    }

    /// <summary>The user's sync settings (the scan interval) changed.</summary>
    internal void refreshResultSettings()
    {
        if (preferences == null)
        {
            return;
        }
        scanInterval = preferences.Rank;
        wake.Set();
    }

    /// <summary>The repositories changed: the running pass stops and a new one starts over the current list.</summary>
    internal void Stop()
    {
        stopRequested = true;
        wake.Set();
    }

    /// <summary>The passes run until the session ends (log-out or deletion completes the ConnectionManager's state).</summary>
    private void RunPasses()
    {
        while (!AppServices.AppServices.ConnectionManager.IsCompleted)
        {
            stopRequested = false;
            foreach (long repoId in folders.GetRepoIds())
            {
                if (stopRequested)
                {
                    break;
                }
                if (folders.IsEnabled(repoId))
                {
                    SyncRepository(repoId);
                }
            }
            NetworkCatalogChanged?.Invoke(this, EventArgs.Empty);
            int? interval = scanInterval;
            wake.WaitOne(interval.HasValue ? TimeSpan.FromSeconds(interval.Value) : Timeout.InfiniteTimeSpan);
        }
    }

    private void SyncRepository(long repoId)
    {
        VfsFolder root = folders.GetRepositoryFolder(repoId);
        if (!openStores.TryGetValue(repoId, out FileStoreRepository store))
        {
            // The repository's open segment (a copy of its last range): its watcher writes each change into it.
            store = new FileStoreRepository(index.PathIds, folders, index.CreateNextSegment(repoId));
            openStores[repoId] = store;
            new DirectoryScanJob(repoId, new DirectoryInfo(folders.getAbsPath(repoId)), store).Shutdown();
        }
        // The scan compares the folder with the last range.
        var lastRange = new FileStoreRepository(index.PathIds, folders, index.GetOrAddSegment(repoId, index.PathResolver.GetLastFileId(repoId)));
        var scanner = new FolderScanner(repoId, store, lastRange, false);
        var disposables = new List<IDisposable>();
        try
        {
            scanner.ScanFolder(root, new string[0], disposables);
        }
        finally
        {
            disposables.ForEach(item => item.Dispose());
        }
        new ChunkRepairer(repoId, store, this, scanner, false).RepairFiles(root);

        List<LinkRecord> uploads = store.GetPendingUploads();
        // The store answers null when nothing is pending.
        if (uploads == null)
        {
            return;
        }
        foreach (LinkRecord upload in uploads)
        {
            if (stopRequested)
            {
                return;
            }
            string[] path = upload.Tags.ToArray();
            long pathId = index.PathIds.AllocateSequenceValue(repoId, path);
            VfsFile transferFile = transferFiles.GetFileWhenReady(pathId.ToString(CultureInfo.InvariantCulture), 0);
            var uploader = new ChunkUploader(new SyncContext { Source = root.GetRelativeFile(path) }, preferences, folders,
                AppServices.AppServices.DeviceSync, transferHandler, AppServices.AppServices.TransferQueue);
            uploader.TryUpload(transferFile, store.GetFileInfos(repoId, path), pathId, repoId);
        }
    }

    /// <summary>The time of the pass: files hashed more than a day before it are hashed again (ChunkRepairer).</summary>
    public long GetTimeout()
    {
        return UnixTime.Now();
    }

    /// <summary>A path from the store is opened below the repository root only when no name in it leaves that root.</summary>
    public bool ValidateArgs(string[] path)
    {
        return path.Length != 0 && path.All(name => name.Length != 0 && name != "." && name != ".."
            && name.IndexOf(Path.DirectorySeparatorChar) < 0 && name.IndexOf(Path.AltDirectorySeparatorChar) < 0);
    }
}
