/*
 * Prepares a file upload by counting how many of its chunks still need to be sent. When a local
 * copy already exists, its leading chunks are read and hashed against the chunk records. The file
 * is cut back to the last matching chunk boundary, so only the rest is resent. That count goes
 * with everything else to the transfer handler.
 */
using System;
using System.IO;
using syrinex.logger;
using syrinex.vfs;

internal class ChunkUploader
{
    private SyncContext context;
    private DbBackedSettings settings;
    private ChunkBuffer chunkBuffer;
    private DeviceSync deviceManager;
    private ITransferHandler transferHandler;
    private TransferQueue transferQueue;

    public ChunkUploader(SyncContext context, DbBackedSettings settings, ChunkBuffer chunkBuffer, DeviceSync deviceManager, ITransferHandler transferHandler, TransferQueue transferQueue)
    {
        this.context = context;
        this.settings = settings;
        this.chunkBuffer = chunkBuffer;
        this.deviceManager = deviceManager;
        this.transferHandler = transferHandler;
        this.transferQueue = transferQueue;
    }

    public bool TryUpload(VfsFile file, CachedRecord[] chunks, long first, long second)
    {
        string prefix = Logger.GetLogPrefix();
        // A file that doesn't exist yet needs every chunk sent.
        int remaining = chunks.Length;
        if (file.Exists)
        {
            remaining = CountChunksToResend(prefix, file, chunks);
        }
        // first and second are passed to the handler unchanged.
        return transferHandler.TransferFile(file, chunks, remaining, context, settings.Version, deviceManager, chunkBuffer, transferQueue, first, second);
    }

    /// <summary>
    /// Example: with 5 chunk records whose first 3 match on disk, the file is truncated to the end
    /// of chunk 3 and 2 is returned.
    /// </summary>
    private int CountChunksToResend(string prefix, VfsFile file, CachedRecord[] chunks)
    {
        try
        {
            int index = 0;
            bool matching = true;
            long validLength = 0L;
            using (Stream readStream = file.GetReadStream())
            {
                while (matching && index < chunks.Length)
                {
                    // Each record's Attempts is the chunk length and its Expiry is the offset,
                    // which is cast to int here.
                    byte[] data = FileHelpers.ReadExact(prefix, chunks[index].Attempts, (int)chunks[index].Expiry, readStream);
                    if (!FileHelpers.ComputeHash(data).Equals(chunks[index].Label, StringComparison.InvariantCulture))
                    {
                        matching = false;
                        using (Stream writeStream = file.GetWriteStream())
                        {
                            // Truncates to the sum of the matching chunk lengths, dropping the
                            // first mismatched chunk and everything after it.
                            writeStream.SetLength(validLength);
                        }
                        // Clearing matching ends the loop, so index stays at the first bad chunk.
                        continue;
                    }
                    validLength += chunks[index].Attempts;
                    index++;
                }
            }
            return chunks.Length - index;
        }
        catch (Exception ex)
        {
            Logger.Info2(prefix, Module.aa<string>(1197037161), ex);
            using (Stream writeStream = file.GetWriteStream())
            {
                // After any error, the file is emptied and every chunk is counted for resending.
                writeStream.SetLength(0L);
            }
            return chunks.Length;
        }
    }
}
