/*
 * Extends the base record with a label, CachedRecord items, a timestamp and a version number.
 */
using System;

internal class EntryRecord : BaseRecord
{
    internal string Label;
    internal CachedRecord[] Items;
    internal long Timestamp;
    internal int Version;
}
