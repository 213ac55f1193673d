/// <summary>
/// Which side of a transfer a query over the transfer records looks at (RecordStore, the status page lists).
/// </summary>
internal enum SearchScope
{
    Local,
    Remote,
}
