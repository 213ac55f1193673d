using syrinex.vfs;

/// <summary>
/// The transfer of a file's chunks between this device and another (ChunkUploader): the last <c>remaining</c> of
/// <c>chunks</c> are written into <c>file</c>, the progress of transfer <c>first</c> reported on the queue; true when
/// the file is complete.
/// </summary>
internal interface ITransferHandler
{
    bool TransferFile(VfsFile file, CachedRecord[] chunks, int remaining, SyncContext context, int version, DeviceSync devices, ChunkBuffer chunkBuffer, TransferQueue transferQueue, long first, long second);
}
