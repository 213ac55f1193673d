using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

class NamedSet {
    public string Name;
    public List<string> Items;
    public long Size;
}
/// <summary>
/// With no members, this serializes as {}, and Newtonsoft.Json ignores unknown JSON members by
/// default, so any object reads into it.
/// </summary>
class HistoryResult {
}
class CallOptions {
}
class SessionResult {
    public string Title;
    public List<string> Authors;
    public List<string> Keywords;
}
class RemoveArgs {
    public string Name;
    public List<string> Items;
}
class SegmentList {
    public long StartOffset;
    public long Timestamp;
    public List<ArchiveSegment> Segments;
}
class ArchiveSegment {
    public long Position;
    public long Timestamp;
    public string Label;
}
class EntryListArgs {
    public string Name;
    public List<string> Items;
}
class ChildrenResult {
    public ChunkData Payload;
    public long Offset;
}
class ChunkData {
    public List<TimedRecord> Records;
    public List<TimeMarker> Markers;
}
class TimedRecord {
    public string Key;
    public long Start;
    public long End;
    public long Duration;
}
class TimeMarker {
    public string Key;
    public long Tick;
}
class StatusArgs {
}
class StatusResult {
    public List<BatchItem> Files;
}
class OrderArgs {
    public string Revision;
    public List<string> Items;
    public string Author;
    public long ValidFrom;
    public long ValidTo;
}
class CreateResult {
    /// <summary>
    /// Newtonsoft.Json writes byte arrays as base64 strings.
    /// </summary>
    public byte[] Data;
    public bool IsComplete;
}
class ItemQueryArgs {
    public long Sequence;
    public List<string> Hosts;
}
class DeltaResult {
    public long Id;
    public string Label;
    public long Sequence;
    public long Duration;
    public BundleRecord Details;

}
class RecordArgs {
    public string Value;
    public long Expiry;
}
class EntryResult {
}
class BundleRecord {
    public List<AddressRecordDetail> Addresses;
    public List<LinkRecord> Links;
    public List<ChildEntry> Groups;
    public List<FolderNode> Events;
}
class AddressRecordDetail {
    public string Name;
    public List<string> Tags;
    public long Start;
    public long End;
    public List<AddressResult> Children;
    public List<DataChunk> Links;
}
class LinkRecord {
    public string Name;
    public List<string> Tags;
    public long Start;
    public long End;
}
class ChildEntry {
    public string Name;
    public List<string> Tags;
    public List<AddressResult> Children;
    public long End;
}
class FolderNode {
    public string Name;
    public List<string> Tags;
    public long End;
}
class AddressResult {
    public long Index;
    public long Total;
}
class DataChunk {
    public long Timestamp;
    public byte[] Data;
}
class FrameCodec {
}
class ValueRange {
    public long Minimum;
    public long Maximum;
}
class SumArgs {
    public long ValidFrom;
    public long ValidTo;
}
class TickHolder {
    public long Ticks;
}
class FlagArgs {
    public string Text;
    public bool IsActive;
}
class NoticeResult {
}
class BatchArgs {
    public List<FailedItem> Entries;
}
class FailedItem {
    public string Name;
    public long Weight;
}
class BatchResult2 {
}
class DocumentArgs {
    public string Title;
}
class DocumentResult {
}
class UploadArgs {
    public List<BatchItem> Files;
}
class BatchResult {
}
class BatchItem {
    public string Name;
    public long Length;
    public string Checksum;
    public bool IsHidden;
    public bool IsReadOnly;
    public long Modified;
    public string Owner;
}
internal class ChunkException : Exception {
    internal ChunkException(string message) : base(message) { }
}
internal class RelayStream : Stream {
    /// <summary>
    /// Returns the number of bytes placed in buffer, at most count. It receives the current
    /// ReadTimeout.
    /// </summary>
    public delegate Task<int> ReadDelegate(byte[] buffer, int offset, int count, TimeSpan timeout);
    public delegate Task<bool> WriteDelegate(byte[] buffer, int offset, int count, TimeSpan timeout);
    public delegate Task<bool> CloseDelegate();
    public delegate Task<bool> FlushDelegate();
    /// <summary>
    /// These follow whether a callback was supplied, matching the guards in Read and Write.
    /// </summary>
    public override bool CanRead => _read != null;
    public override bool CanWrite => _write != null;
    public override bool CanSeek => false;
    public override long Length { get { throw new NotSupportedException(Module.ab<string>(-70843383)); } }

    public override long Position
    { get { throw new NotSupportedException(Module.z<string>(-42701757)); } set { throw new NotSupportedException(Module.aa<string>(1434594736)); } }

    public override bool CanTimeout => true;

    /// <summary>
    /// Timeouts are kept as TimeSpan and handed to the callbacks as they are. The getter truncates
    /// to whole milliseconds, and -1 stays -1.
    /// </summary>
    public override int ReadTimeout { get { return (int)_readTimeout.TotalMilliseconds; } set { _readTimeout = TimeSpan.FromMilliseconds(value); } }
    public override int WriteTimeout { get { return (int)_writeTimeout.TotalMilliseconds; } set { _writeTimeout = TimeSpan.FromMilliseconds(value); } }
    ReadDelegate _read;
    WriteDelegate _write;
    FlushDelegate _flush;
    CloseDelegate _close;
    TimeSpan _readTimeout, _writeTimeout;

    /// <summary>
    /// Both timeouts start at -1 ms, the usual "infinite" value. Read and write may be null, which
    /// makes the stream read-only or write-only.
    /// </summary>
    public RelayStream(ReadDelegate read, WriteDelegate write, FlushDelegate flush, CloseDelegate close)
    { _read = read; _write = write; _flush = flush; _close = close; _readTimeout = TimeSpan.FromMilliseconds(-1); _writeTimeout = TimeSpan.FromMilliseconds(-1); }

    [MethodImplAttribute(MethodImplOptions.NoInlining)]
    public override long Seek(long offset, SeekOrigin origin)
    { throw new NotSupportedException(Module.ac<string>(-1803805263)); }

    [MethodImplAttribute(MethodImplOptions.NoInlining)]
    public override void SetLength(long value) { throw new NotSupportedException(Module.q<string>(-298512009)); }

    [MethodImplAttribute(MethodImplOptions.NoInlining)]
    public override int Read(byte[] buffer, int offset, int count)
    {
        if (_read == null) { throw new NotSupportedException(Module.ad<string>(68514982)); }
        // Blocks the calling thread until the callback's task finishes. A faulted task surfaces as
        // AggregateException rather than its inner exception.
        return _read(buffer, offset, count, _readTimeout).Result;
    }

    [MethodImplAttribute(MethodImplOptions.NoInlining)]
    public override void Write(byte[] buffer, int offset, int count)
    {
        if (_write == null) { throw new NotSupportedException(Module.z<string>(-909558034)); }
        // The write callback reports failure by returning false, which becomes an IOException
        // here. Success is only checked, never a byte count.
        if (!_write(buffer, offset, count, _writeTimeout).Result) { throw new IOException(Module.w<string>(-839360823)); }
    }

    [MethodImplAttribute(MethodImplOptions.NoInlining)]
    public override void Flush()
    {
        // The flush callback is invoked without a null check, so a flush delegate must be supplied
        // even for a read-only stream.
        if (!_flush().Result) { throw new IOException(Module.u<string>(132765554)); }
    }
    [MethodImplAttribute(MethodImplOptions.NoInlining)]
    public override void Close()
    {
        // Stream.Dispose calls Close, so disposing also runs the close callback, and a false
        // result throws IOException out of Dispose.
        if (!_close().Result) { throw new IOException(Module.z<string>(-1790798315)); }
    }
}
