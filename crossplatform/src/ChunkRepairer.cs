/*
 * Re-chunks files whose stored records are stale and sends the results to the store. RepairFiles
 * takes paths from GetChangedPaths: first the paths queued by the FolderScanner, then store
 * entries. It reads each existing file in 1 MiB chunks, hashes every chunk, and builds the
 * whole-file hash from the chunk digests. It then uploads the chunk list, the file hash and the
 * length for that path. A missing file has its store entry deleted, and a read failure is recorded
 * as an upload with no chunks and length -1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using syrinex.logger;
using syrinex.vfs;

internal class ChunkRepairer
{
    /// <summary>
    /// Chunk length in bytes (1 MiB); every chunk except the last of a file is exactly this size.
    /// </summary>
    private const int ChunkSize = 1048576;

    private long volumeId;
    private IVfsStore store;
    private ICommandRunner commandRunner;
    private FolderScanner scanner;
    /// <summary>
    /// When set, the first file processed is deleted before reading, and the flag is then cleared.
    /// </summary>
    private bool testDeleteFile;

    internal ChunkRepairer(long volumeId, IVfsStore store, ICommandRunner commandRunner, FolderScanner scanner, bool testDeleteFile)
    {
        this.volumeId = volumeId;
        this.store = store;
        this.commandRunner = commandRunner;
        this.scanner = scanner;
        this.testDeleteFile = testDeleteFile;
    }

    internal void RepairFiles(VfsFolder root)
    {
        string prefix = Logger.GetLogPrefix();
        // Example: if the timeout is 200000 and a day is 86400 seconds, store entries are queried
        // with cutoff 113600.
        long cutoff = commandRunner.GetTimeout() - UnixTime.SecondsPerDay;
        foreach (string[] path in GetChangedPaths(cutoff))
        {
            // A path that fails validation ends the whole pass with return, so later paths are
            // left for a future call.
            if (!commandRunner.ValidateArgs(path))
            {
                Logger.Info3(prefix, string.Concat(Module.r<string>(-1108095578), string.Join(Module.u<string>(-957403723), path), Module.z<string>(522046664)));
                return;
            }
            Logger.Info3(prefix, string.Concat(Module.v<string>(1654626784), string.Join(Module.w<string>(-533692328), path)));

            VfsFile file = root.GetRelativeFile(path);
            if (!file.Exists)
            {
                Logger.Info3(prefix, string.Concat(Module.u<string>(-1597399075), string.Join(Module.aa<string>(1511759223), path), Module.v<string>(1054247304)));
                // The file is gone, so its entry for this path is removed from the store instead
                // of being re-chunked.
                store.DeleteFolder(volumeId, path);
                continue;
            }

            List<CachedRecord> chunks = new List<CachedRecord>();
            ChunkHasher fileHasher = new ChunkHasher();
            long startOffset = 0L;
            long chunkOffset = 0L;
            long totalLength = 0L;
            try
            {
                if (testDeleteFile)
                {
                    file.DeleteFile();
                    testDeleteFile = false;
                }
                using (Stream stream = file.GetReadStream())
                {
                    byte[] buffer = new byte[ChunkSize];
                    // startOffset is always 0 here, so reading always starts at the beginning of
                    // the file.
                    stream.Seek(startOffset, SeekOrigin.Begin);
                    int read = stream.Read(buffer, 0, ChunkSize);
                    while (read > 0)
                    {
                        int lastRead = read;
                        // Stream.Read may return fewer bytes than asked, so this keeps reading
                        // until the buffer is full or a read returns 0. Example: 400000 then
                        // 648576 bytes fill a 1048576 buffer.
                        while (read != ChunkSize && lastRead > 0)
                        {
                            lastRead = stream.Read(buffer, read, ChunkSize - read);
                            read += lastRead;
                        }
                        totalLength += read;

                        ChunkHasher chunkHasher = new ChunkHasher();
                        chunkHasher.Update(buffer, 0u, (uint)read);
                        string chunkHash = chunkHasher.GetHexDigest();
                        byte[] digest = chunkHasher.GetDigest();
                        // The file hash covers the chunk digests in order, not the raw file bytes.
                        fileHasher.Update(digest, 0u, (uint)digest.Length);

                        CachedRecord chunk = new CachedRecord
                        {
                            Expiry = chunkOffset,
                            Attempts = read,
                            Label = chunkHash,
                            IsActive = false
                        };
                        chunks.Add(chunk);
                        // A short chunk means the stream ended, so it is the last one. Example: a
                        // 2621440-byte file gives chunks at offsets 0, 1048576 and 2097152 with
                        // lengths 1048576, 1048576 and 524288.
                        if (chunk.Attempts != ChunkSize)
                        {
                            break;
                        }
                        chunkOffset += read;
                        // For a file whose length is an exact multiple of ChunkSize, this read
                        // returns 0 and ends the loop.
                        read = stream.Read(buffer, 0, ChunkSize);
                    }
                }
            }
            catch (Exception ex)
            {
                if (file.Exists)
                {
                    Logger.Info2(prefix, Module.v<string>(2090090117), ex);
                }
                // A failed read is recorded with no chunks, no hash and length -1.
                store.UploadChunks(volumeId, path, null, null, -1L);
                continue;
            }

            if (chunks.Count != 0)
            {
                // Only the final chunk is flagged active. An empty file has no chunks, a total
                // length of 0 and a hash over no input.
                chunks[chunks.Count - 1].IsActive = true;
            }
            string fileHash = fileHasher.GetHexDigest();
            store.UploadChunks(volumeId, path, chunks.ToArray(), fileHash, totalLength);
        }
    }

    /// <summary>
    /// Runs lazily: queued scanner changes are drained first, then the store is asked until
    /// GetRootDirectory returns null.
    /// </summary>
    private IEnumerable<string[]> GetChangedPaths(long cutoff)
    {
        List<string[]> pending = scanner.TakePendingChanges();
        if (pending != null)
        {
            foreach (string[] path in pending)
            {
                yield return path;
            }
        }

        EntryRecord entry;
        while ((entry = store.GetRootDirectory(cutoff)) != null)
        {
            yield return entry.Tags;
        }
    }
}
