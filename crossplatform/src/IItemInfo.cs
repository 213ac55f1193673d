/// <summary>
/// A cursor over item bytes (ByteArrayReader).
/// </summary>
internal interface IItemInfo
{
    int GetItemCount();
    int GetRevision();
    bool IsReadOnly();
    string GetLabel();
}
