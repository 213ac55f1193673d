/// <summary>
/// Seven descriptor classes each implement IStorageQuota the same way: GetLength returns the public
/// Length field and GetFileNames returns the FileNames array reference itself, so changes to its
/// elements show in the descriptor. They differ only in the extra public fields they carry, which
/// these two methods never read. Nothing is checked, so a descriptor with unset fields reports zero
/// length and null file names.
/// </summary>
class FullDescriptor : IStorageQuota
{
    public long Length;
    public string[] FileNames;
    public MetricsSnapshot[] Segments;
    public CachedRecord[] Fragments;
    public long Start;
    public long Timestamp;

    public long GetLength()
    {
        return Length;
    }

    public string[] GetFileNames()
    {
        return FileNames;
    }
}

class BasicDescriptor : IStorageQuota
{
    public long Length;
    public string[] FileNames;
    public long Timestamp;

    public long GetLength()
    {
        return Length;
    }

    public string[] GetFileNames()
    {
        return FileNames;
    }
}

class MinimalDescriptor : IStorageQuota
{
    public long Length;
    public string[] FileNames;

    public long GetLength()
    {
        return Length;
    }

    public string[] GetFileNames()
    {
        return FileNames;
    }
}

class SizedDescriptor : IStorageQuota
{
    public long Length;
    public string[] FileNames;
    public long Created;
    public long Modified;
    public MetricsSnapshot[] Segments;

    public long GetLength()
    {
        return Length;
    }

    public string[] GetFileNames()
    {
        return FileNames;
    }
}

/// <summary>
/// Holds every field of SizedDescriptor plus FullDescriptor's Fragments, Start and Timestamp.
/// </summary>
class SizedFullDescriptor : IStorageQuota
{
    public long Length;
    public string[] FileNames;
    public long Created;
    public long Modified;
    public MetricsSnapshot[] Segments;
    public CachedRecord[] Fragments;
    public long Start;
    public long Timestamp;

    public long GetLength()
    {
        return Length;
    }

    public string[] GetFileNames()
    {
        return FileNames;
    }
}

/// <summary>
/// Only descriptor with lock, priority and position fields; its arrays are named Blocks, Children
/// and Parents rather than Fragments and Segments.
/// </summary>
class ExtendedDescriptor : IStorageQuota
{
    public long Length;
    public string[] FileNames;
    public long Created;
    public long Modified;
    public bool IsLocked;
    public int Priority;
    public long Position;
    public CachedRecord[] Blocks;
    public MetricsSnapshot[] Children;
    public MetricsSnapshot[] Parents;

    public long GetLength()
    {
        return Length;
    }

    public string[] GetFileNames()
    {
        return FileNames;
    }
}

/// <summary>
/// Same fields as MinimalDescriptor plus Segments.
/// </summary>
class IndexedDescriptor : IStorageQuota
{
    public long Length;
    public string[] FileNames;
    public MetricsSnapshot[] Segments;

    public long GetLength()
    {
        return Length;
    }

    public string[] GetFileNames()
    {
        return FileNames;
    }
}
