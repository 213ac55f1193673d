using System.Collections.Generic;

/// <summary>
/// FolderLoader's duplicate rule for a file's entries from the index and from the running sync: the same file (Id) on
/// the same device (Kind) is one entry.
/// </summary>
internal class LocalFileEntryComparer : IEqualityComparer<TransferRecord>
{
    public bool Equals(TransferRecord x, TransferRecord y) => x.Id == y.Id && x.Kind == y.Kind;

    public int GetHashCode(TransferRecord obj) => obj.Id.GetHashCode() ^ obj.Kind;
}
