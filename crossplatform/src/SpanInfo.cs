/// <summary>
/// What a Span2 carries besides its bounds; no caller reads a member of it.
/// </summary>
internal class SpanInfo
{
}
