/// <summary>
/// Adds no members, so it carries only the inherited Tags and Id.
/// </summary>
internal class EmptyRecord : BaseRecord
{
}
