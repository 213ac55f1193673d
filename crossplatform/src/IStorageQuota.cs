/// <summary>
/// The common face of the stored-item descriptors (Descriptors.cs): their length and their file names.
/// </summary>
internal interface IStorageQuota
{
    long GetLength();
    string[] GetFileNames();
}
