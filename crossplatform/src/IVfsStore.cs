using syrinex.vfs;

/// <summary>
/// The per-volume file index the scanners and watchers write to (FileStoreRepository). Paths are arrays of names
/// below the volume root.
/// </summary>
internal interface IVfsStore
{
    void CreateFile(long a, string[] b, long e, VfsKind s);
    void CopyFile(long a, string[] b, string[] e, long s);
    void DeleteFile(long a, string[] b);
    void WriteFile(long a, string[] b, long e, VfsKind s, string x);
    void MoveFile(long a, string[] b, string[] e, long s);
    void DeleteFolder(long a, string[] b);
    void UploadChunks(long a, string[] b, CachedRecord[] e, string s, long x);
    CachedRecord[] GetFileInfos(long a, string[] b);
    void SetReadOnly(long a, string[] b, bool e, long s);
    EmptyRecord GetDirectory(long a, string[] b);
    EntryRecord GetFile(long a, string[] b);
    void RenameFile(long a, string[] b, long e);
    EntryRecord GetRootDirectory(long a);
}
