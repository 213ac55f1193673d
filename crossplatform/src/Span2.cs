/// <summary>
/// Holds a start, end and extent as longs with a SpanInfo, all of which can be replaced after
/// construction.
/// </summary>
internal class Span2
{
    private long start;
    private long end;
    private long extent;
    private SpanInfo info;
    /// <summary>
    /// Stores its arguments as given, without checking that start precedes end or that extent
    /// relates to them.
    /// </summary>
    internal Span2(long a, long b, long e, SpanInfo s)
    {
        this.start = a;
        this.end = b;
        this.extent = e;
        this.info = s;
    }
    internal long Start { get { return start; } set { start = value; } }
    internal long End { get { return end; } set { end = value; } }
    internal long Extent { get { return extent; } set { extent = value; } }
    internal SpanInfo Info { get { return info; } set { info = value; } }
}
