/*
 * Plain mutable data holders: each class only stores values, and any checking or meaning of its
 * fields rests with the code that reads and writes them.
 */
using System;

/// <summary>
/// Each property passes straight through to its backing field, so any value, including null or
/// negative, is stored unchanged.
/// </summary>
internal class ValueBag
{
    string _label;
    public string Label { get => _label; set => _label = value; }
    long _value;
    public long Value { get => _value; set => _value = value; }
    string _tag;
    public string Tag { get => _tag; set => _tag = value; }
    int _flags;
    public int Flags { get => _flags; set => _flags = value; }
}

/// <summary>
/// Public fields start at their defaults, zero for the numbers and null for Path, until assigned.
/// </summary>
internal class TransferRecord
{
    public long Id;
    public int Kind;
    public long Size;
    public int Status;
    public long Checksum;
    public string Path;
    public int Retries;
}

internal class LinkedRecord
{
    public long Id;
    public int Kind;
    public ThemeMode Target;
    public long Offset;
}

internal class CompactRecord
{
    public long Id;
    public int Kind;
    public int Status;
    public long Size;
}

internal class IndexedRecord
{
    public long Id;
    public int Kind;
    public int Index;
    public long Position;
}

internal class TimestampedRecord
{
    public long Stamp;
    public long Id;
    public int Kind;
    public long Modified;
    public int Revision;
    public string Name;
}

internal class ScheduledRecord
{
    public long Stamp;
    public long Due;
    public string Note;
    public int Priority;
    public int Attempts;
}

internal class NamedRecord
{
    public string Name;
    public int Version;
    public long Weight;
}

/// <summary>
/// Nothing ties Start, End, Step and Span together, so an End below Start is stored as given.
/// </summary>
internal class IntervalRecord
{
    public int Version;
    public long Start;
    public long End;
    public long Step;
    public long Span;
}

internal class LabelledRecord
{
    public long Stamp;
    public string Caption;
    public long Amount;
    public string Detail;
}

/// <summary>
/// Shares its first eight fields with IndexedVfsEntry, differing only in Modified versus Index;
/// neither derives from the other, so copying between them means assigning each field.
/// </summary>
internal class VfsEntry
{
    public long Id;
    public syrinex.vfs.VfsKind Kind;
    public string Path;
    public string Owner;
    public string Hash;
    internal long MutateCount;
    internal bool IsDirectory;
    internal bool IsReadOnly;
    internal long Modified;
}

internal class IndexedVfsEntry
{
    public long Id;
    public syrinex.vfs.VfsKind Kind;
    public string Path;
    public string Owner;
    public string Hash;
    internal long MutateCount;
    internal bool IsDirectory;
    internal bool IsReadOnly;
    internal int Index;
}

internal class SummaryRecord
{
    public long Stamp;
    public long Total;
    public long Modified;
    public int Revision;
    public string Name;
}
