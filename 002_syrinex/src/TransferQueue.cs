/// <summary>
/// A repository's transfer state: busy (connecting or waiting) or the bytes sent so far of the total.
/// </summary>
internal delegate void TransferStateHandler(long repoId, bool isBusy, bool isConnecting, bool isWaiting, long sentBytes, long totalBytes);

/// <summary>
/// The queue of the running transfers (AppServices.TransferQueue), as far as the pages use it: the file page follows
/// each repository's transfer state. The transfers themselves (ChunkUploader and the sync engine) raise it.
/// </summary>
internal class TransferQueue
{
    internal event TransferStateHandler TransferStateChanged;
}
