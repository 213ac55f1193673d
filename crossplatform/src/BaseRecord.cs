/// <summary>
/// Holds a tag array and a numeric Id that every derived record inherits.
/// </summary>
internal class BaseRecord
{
    internal string[] Tags;
    internal long Id;
}
