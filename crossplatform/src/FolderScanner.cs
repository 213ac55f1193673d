/*
 * Walks a folder tree and records every folder and file in the target store. Chunk records are
 * copied from the source store wherever the source already knows the file. A file whose length or
 * write time differs from the source entry is queued in pendingChanges. ChunkRepairer collects
 * that queue through TakePendingChanges and re-chunks those files. Every file and folder object
 * opened during the walk is added to the caller's disposables list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using syrinex.logger;
using syrinex.vfs;

internal class FolderScanner
{
    private long volumeId;
    private IVfsStore targetStore;
    private IVfsStore sourceStore;
    private bool testDeleteFolder;
    private List<string[]> pendingChanges = new List<string[]>();

    public FolderScanner(long volumeId, IVfsStore targetStore, IVfsStore sourceStore, bool testDeleteFolder)
    {
        this.volumeId = volumeId;
        this.targetStore = targetStore;
        this.sourceStore = sourceStore;
        this.testDeleteFolder = testDeleteFolder;
    }

    /// <summary>
    /// Interlocked.Exchange swaps in a fresh list and returns the old one, so each queued path is
    /// handed out once.
    /// </summary>
    internal List<string[]> TakePendingChanges()
    {
        List<string[]> empty = new List<string[]>();
        return Interlocked.Exchange(ref pendingChanges, empty);
    }

    internal void ScanFolder(VfsFolder folder, string[] path, List<IDisposable> disposables)
    {
        string prefix = Logger.GetLogPrefix();
        try
        {
            // An empty path is the root, which is walked but not recorded as an entry itself.
            if (path.Length != 0)
            {
                long folderWriteTime = folder.LastWriteUnixTime;
                targetStore.CreateFile(volumeId, path, folderWriteTime, folder.Kind);
                targetStore.SetReadOnly(volumeId, path, true, folderWriteTime);
                if (testDeleteFolder)
                {
                    folder.TestDeleteFolderRecirsive();
                    testDeleteFolder = false;
                }
            }

            List<VfsFile> files = folder.GetFiles().ToList();
            disposables.AddRange(files);
            foreach (VfsFile file in files)
            {
                // Each file gets a new path array, so queued paths never share storage with the
                // parent path.
                string[] filePath = new string[path.Length + 1];
                Array.Copy(path, filePath, path.Length);
                filePath[path.Length] = file.Name;
                long writeTime = file.LastWriteUnixTime;
                string descriptor = file.Descriptor;
                VfsKind kind = file.Kind;
                targetStore.WriteFile(volumeId, filePath, writeTime, kind, descriptor);
                targetStore.RenameFile(volumeId, filePath, file.Length);

                EntryRecord entry = sourceStore.GetFile(volumeId, filePath);
                if (entry != null)
                {
                    CachedRecord[] chunks = sourceStore.GetFileInfos(volumeId, filePath);
                    // entry.Timestamp is passed as the length and then compared with file.Length.
                    // entry.Id is compared with the write time.
                    targetStore.UploadChunks(volumeId, filePath, chunks, entry.Label, entry.Timestamp);
                    if (file.Length != entry.Timestamp)
                    {
                        Logger.Info3(prefix, string.Concat(new string[]
                        {
                            Module.r<string>(995905005),
                            string.Join(Module.aa<string>(1511759223), filePath),
                            Module.v<string>(1806222828),
                            entry.Timestamp.ToString(),
                            Module.q<string>(-771415152),
                            file.Length.ToString()
                        }));
                        // The copied chunks may describe old content, so the path is queued for
                        // re-chunking.
                        pendingChanges.Add(filePath);
                    }
                    else if (writeTime != entry.Id)
                    {
                        Logger.Info3(prefix, string.Concat(new string[]
                        {
                            Module.ab<string>(-1360931067),
                            string.Join(Module.r<string>(-1853488680), filePath),
                            Module.ae<string>(227040006),
                            entry.Id.ToString(),
                            Module.ab<string>(-1895490233),
                            writeTime.ToString()
                        }));
                        pendingChanges.Add(filePath);
                    }
                }
            }

            List<VfsFolder> subFolders = folder.GetDirectories().ToList();
            disposables.AddRange(subFolders);
            foreach (VfsFolder subFolder in subFolders)
            {
                List<string> subPath = new List<string>(path);
                subPath.Add(subFolder.Name);
                // Recursion is depth-first, and every level adds its objects to the same
                // disposables list.
                ScanFolder(subFolder, subPath.ToArray(), disposables);
            }
        }
        catch (Exception ex)
        {
            // A folder that vanished mid-scan ends its branch quietly; any other error is logged
            // and rethrown.
            if (!folder.Exists)
            {
                return;
            }
            Logger.Info2(prefix, Module.ad<string>(460536736), ex);
            throw;
        }
    }
}
