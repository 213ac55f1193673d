/// <summary>
/// A repository's transfer state: busy (connecting or waiting) or the bytes sent so far of the total.
/// </summary>
internal delegate void TransferStateHandler(long repoId, bool isBusy, bool isConnecting, bool isWaiting, long sentBytes, long totalBytes);

/// <summary>
/// The queue of the running transfers (AppServices.TransferQueue), as far as the pages use it: the file page follows
/// each repository's transfer state. The transfers themselves (ChunkUploader's transfer handler) report on it.
/// </summary>
internal class TransferQueue
{
    internal event TransferStateHandler TransferStateChanged;

    /// <summary>
    /// A transfer's state changed: the listeners are told, and the counter the status page watches
    /// (DiagnosticsState.lastSampleTicks) grows, so the page reloads its transfer lists.
    /// </summary>
    internal void ReportState(long repoId, bool isBusy, bool isConnecting, bool isWaiting, long sentBytes, long totalBytes)
    {
        System.Threading.Interlocked.Increment(ref DiagnosticsState.lastSampleTicks);
        TransferStateChanged?.Invoke(repoId, isBusy, isConnecting, isWaiting, sentBytes, totalBytes);
    }
}
