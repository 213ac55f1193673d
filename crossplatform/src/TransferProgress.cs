/// <summary>
/// Holds byte totals and a chunk count for a transfer as plain settable properties.
/// </summary>
internal class TransferProgress
{
    public long BytesDone { get; set; }

    public long TotalBytes { get; set; }

    public int ChunkCount { get; set; }

    public TransferProgress()
    {
    }
}
