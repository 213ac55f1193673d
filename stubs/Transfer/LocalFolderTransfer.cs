// Stand-in for the wire transfer of a file's chunks between devices (ITransferHandler.TransferFile), which is not in
// the tree and which no served package does. Compiled into crossplatform (its types are the program's own, internal).
// It moves the chunks it is handed between local folders: each chunk still to send is read from the transfer's
// source file (SyncContext.Source) at its offset and written at the same offset into the file it is given, and the
// progress is reported on the transfer queue after each chunk. No other device and no network are involved.
using System.IO;
using System.Linq;
using syrinex.vfs;

internal class LocalFolderTransfer : ITransferHandler
{
    public bool TransferFile(VfsFile file, CachedRecord[] chunks, int remaining, SyncContext context, int version, DeviceSync devices, ChunkBuffer chunkBuffer, TransferQueue transferQueue, long first, long second)
    {
        long total = chunks.Sum(chunk => (long)chunk.Attempts);
        CachedRecord[] toSend = chunks.Skip(chunks.Length - remaining).ToArray();
        long sent = total - toSend.Sum(chunk => (long)chunk.Attempts);
        transferQueue.ReportState(first, true, true, false, sent, total);
        using (Stream source = context.Source.GetReadStream())
        using (Stream target = file.GetWriteStream())
        {
            foreach (CachedRecord chunk in toSend)
            {
                byte[] data = FileHelpers.ReadExact("transfer", chunk.Attempts, (int)chunk.Expiry, source);
                target.Seek(chunk.Expiry, SeekOrigin.Begin);
                target.Write(data, 0, data.Length);
                sent += data.Length;
                transferQueue.ReportState(first, false, false, false, sent, total);
            }
        }
        return true;
    }
}
