using syrinex.vfs;

/// <summary>
/// The context of one transfer (ChunkUploader): the file its chunks are read from.
/// </summary>
internal class SyncContext
{
    internal VfsFile Source;
}
