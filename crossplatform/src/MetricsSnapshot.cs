/*
 * Pairs an int Index with a long Total, outside the BaseRecord hierarchy.
 */
using System;

internal class MetricsSnapshot
{
    public int Index;
    public long Total;
}
