/// <summary>
/// The kind of a status message (MessageFrame.MessageType, ItemStore keys); stored as its integer value.
/// </summary>
internal enum ChangeKind
{
}
