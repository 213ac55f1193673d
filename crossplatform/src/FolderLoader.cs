/*
 * Builds the listing for one virtual folder. Files go into Content and subfolders into
 * ParentContent, and each entry gets a sync state and an icon. BuildFolderListing works out the
 * target id from a root id and a sub-path. It then reads records, labels and users through the
 * storage's transaction runner and adds entries from the SyncWorker. Files are kept only if their
 * kind is in a set built from published label titles plus the loader's own kind. A shared id set
 * stops a path id from being listed twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using syrinex.logger;
using syrinex.ui.helper;
using syrinex.vfs;
using Xamarin.Forms;

/// <summary>
/// Holds the collaborators passed to the constructor and uses them on each BuildFolderListing call.
/// </summary>
internal class FolderLoader
{
    private VfsStorage _syncManager;
    /// <summary>
    /// Kind value that always joins the allowed kind set and decides whether a folder counts as
    /// Missing.
    /// </summary>
    private int _ownKind;
    private SyncWorker _listingProvider;
    private HistoryLoader _historyLoader;
    public FolderLoader(VfsStorage syncManager, int ownKind, SyncWorker listingProvider, HistoryLoader historyLoader)
    {
        _syncManager = syncManager;
        _ownKind = ownKind;
        _listingProvider = listingProvider;
        _historyLoader = historyLoader;
    }
    /// <summary>
    /// Returns Success false with empty lists when the folder is null or does not exist. Returns
    /// Success true with empty lists when the target has no child ids.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public FolderListing BuildFolderListing(
        VfsFolder folder,
        long pathId,
        string[] subPath)
    {
        var rootFolderId = pathId;
        var result = new FolderListing();
        result.Content = new List<FileExplorerObject>();
        result.ParentContent = new List<FileExplorerObject>();
        result.Success = true;
        var session = _syncManager.GetTransactionRunner();
        var pathIds = _syncManager.PathIds;
        var resolver = new SyncStateResolver(session, _historyLoader);
        if (folder == null || !folder.Exists)
        {
            result.Success = false;
            return result;
        }
        // With an empty subPath the root id is the target. Otherwise the target is whatever
        // AllocateSequenceValue returns for the root and the sub-path.
        var targetId = rootFolderId;
        if (subPath.Length != 0)
            targetId = pathIds.AllocateSequenceValue(rootFolderId, subPath);
        var folderPathIds = pathIds.GetChildIds(targetId);
        if (folderPathIds.Length == 0)
        {
            return result;
        }
        List<TransferRecord> localFiles = null;
        List<CompactRecord> remoteFiles = null;
        List<QueryFilter> transfers = null;
        // These three reads share one transaction. Transfers are looked up by the root id, not by
        // the target id.
        session.RunInTransaction((conn, txn) =>
        {
            localFiles = session.Roles.GetOrdersByIds(conn, txn, folderPathIds);
            remoteFiles = session.Permissions.LoadEntriesByIds(conn, txn, folderPathIds);
            transfers = session.Shares.ListRecordsByParent(conn, txn, rootFolderId);
        });
        List<PageSettings> storageItems = null;
        session.RunInTransaction((conn, txn) =>
        {
            storageItems = session.Labels.GetAll(conn, txn);
        });
        // Only titles of published label items are kept; they are matched against user names
        // below.
        var excludedNames = storageItems.Where(item => item.IsPublished).Select(item => item.Title).ToList();

        List<NamedRecord> exclusions = null;
        session.RunInTransaction((conn, txn) =>
        {
            exclusions = session.Users.LoadAll(conn, txn);
        });
        // Names are compared ordinally, so letter case must match. The Version of each matching
        // user becomes an allowed kind.
        var excludedIds = exclusions.Where(record => excludedNames.Contains(record.Name, StringComparer.Ordinal)).Select(record => record.Version).ToList();
        excludedIds.Add(_ownKind);
        var (localEntries, _) = _listingProvider.GetEntriesWithDeletions(targetId);
        // Entries from the listing provider are appended, so the same record can appear twice; the
        // Distinct comparer below removes such duplicates.
        localFiles.AddRange(localEntries);

        // Shared by both loops: SortedSet.Add returns false for an id already seen, so each path
        // id is emitted at most once across files and folders.
        var handledIds = new SortedSet<long>();
        Logger.GetLogPrefix();
        foreach (var localFile in localFiles.Distinct(new LocalFileEntryComparer()))
        {
            var filePathId = localFile.Id;
            // Skips entries with status bit 0 set, and any entry whose Kind is not in excludedIds.
            if ((localFile.Status & 1) != 0 || !excludedIds.Contains(localFile.Kind))
                continue;
            if (!handledIds.Add(filePathId))
                continue;
            var (history, deletions) = _listingProvider.GetEntriesWithoutDeletions(filePathId);

            var (syncState, _, latest) = resolver.ResolveSyncState(filePathId, _ownKind, excludedIds, history, deletions);
            var nameAndPath = _syncManager.PathIds.GetSequenceNames(filePathId);
            session.RunInTransaction((conn, txn) =>
            {
                session.Groups.LoadLinksByOwner(conn, txn, filePathId);
            });
            var fileName = nameAndPath[nameAndPath.Length - 1];
            string extension = null;
            // Examples: "a.TAR.GZ" gives "gz", ".bashrc" gives "bashrc", and "name." leaves
            // extension null because nothing follows the dot.
            var dotIndex = fileName.LastIndexOf('.');
            if (dotIndex != -1 && dotIndex + 1 < fileName.Length)
                extension = fileName.Substring(dotIndex + 1).ToLowerInvariant();

            ImageSource icon = null;
            if (extension != null)
            {
                // The icon key is a Module string followed by the extension. The second argument
                // is true only for Missing or Deleted files.
                var imageSource = new syrinex.ui.helper.StreamImageSource(string.Concat(Module.ad<string>(-469465050), extension), syncState == SyncStateEnum.Missing || syncState == SyncStateEnum.Deleted,
                    false);
                icon = imageSource.ToImageSource();
            }

            // Picks the transfer for this file with the lowest Limit.
            var transfer = transfers.Where(t => t.Offset == localFile.Id).OrderBy(t => t.Limit)
                .FirstOrDefault();
            string syncProgress = null;
            if (transfer != null && transfer.Limit == 0)
            {
                // Example: MaxSize 25 and MinSize 200 give 12.5, which Math.Round rounds to 12 (to
                // even), followed by a Module suffix.
                syncProgress = Math.Round((double)transfer.MaxSize / transfer.MinSize * 100, 0) + Module.ae<string>(839015997);
            }
            else if (transfer != null && transfer.Limit == 1)
            {
                syncProgress = Module.ae<string>(1242530577);
            }

            var fileItem = new FileExplorerObject
            {
                PathId = localFile.Id,
                Name = fileName,
                NameAndPath = nameAndPath,
                DateModification = latest.Size,
                Size = latest.Checksum,
                IsFolder = false,
                SyncState = syncState,
                Icon = icon,
            };
            // SyncProgress is set only when a transfer gave a value, so files without a transfer
            // keep the object's default.
            if (!string.IsNullOrEmpty(syncProgress))
            {
                fileItem.SyncProgress = syncProgress;
            }
            result.Content.Add(fileItem);
        }

        foreach (var remoteFile in remoteFiles)
        {
            if ((remoteFile.Status & 1) != 0)
                continue;
            var remoteId = remoteFile.Id;
            if (!handledIds.Add(remoteId))
            {
                continue;
            }
            var syncState = SyncStateEnum.InSync;
            // Folders start as InSync and change to Missing only by the check below.
            var icon = InSyncIcon.Value;
            var matching = remoteFiles
                .Where(r => r.Id == remoteId && excludedIds.Contains(r.Kind))
                .ToList();
            // The record with the largest Size supplies the folder's DateModification.
            var latestRemote = remoteFiles
                .Where(r => r.Id == remoteId)
                .OrderByDescending(r => r.Size)
                .FirstOrDefault();
            if (matching != null)
            {
                // The folder is Missing when none of its unflagged records with an allowed kind
                // has the loader's own kind.
                if (!matching.Where(r => (r.Status & 1) == 0).Select(r => r.Kind).Contains(_ownKind))
                {
                    syncState = SyncStateEnum.Missing;
                    icon = MissingIcon.Value;
                }
            }

            var nameAndPath = _syncManager.PathIds.GetSequenceNames(remoteId);
            // Folders carry Size -1 because no byte size is computed for them.
            var folderItem = new FileExplorerObject()
            {
                Name = nameAndPath[nameAndPath.Length - 1],
                NameAndPath = nameAndPath,
                DateModification = latestRemote.Size,
                Size = -1,
                IsFolder = true,
                SyncState = syncState,
                Icon = icon,
            };
            result.ParentContent.Add(folderItem);
        }

        return result;
    }
    /// <summary>
    /// Each icon is created on the first read of Value and then shared by every FolderLoader.
    /// </summary>
    static Lazy<ImageSource> DefaultIcon = new Lazy<ImageSource>(() => ImageProviderExtension.MakeImageSource(Module.aa<string>(412238979)));
    static Lazy<ImageSource> InSyncIcon = new Lazy<ImageSource>(() => ImageProviderExtension.MakeImageSource(Module.z<string>(2024702181)));
    static Lazy<ImageSource> DeletedIcon = new Lazy<ImageSource>(() => ImageProviderExtension.MakeImageSource(Module.q<string>(-1270676926)));
    static Lazy<ImageSource> MissingIcon = new Lazy<ImageSource>(() => ImageProviderExtension.MakeImageSource(Module.w<string>(451220714)));

}
