/*
 * Reads one HTTP-style record from a stream: a first line, then header lines up to a blank line,
 * then a body. ReadRecordAsync is the entry point. It reads lines through ReadLineAsync. When a
 * Content-Type header is present, the body is decoded as chunks by ReadChunkedPayloadAsync.
 * Otherwise exactly Content-Length bytes are read. Both body paths pull their bytes through
 * ReadExactlyAsync. Each byte becomes one char, so header text is not decoded as UTF-8.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Ixrinex;
internal class RecordStreamReader
{
    /// <summary>
    /// Returns 0–255, or -1 at end of stream, so callers can tell a zero byte from the end. It
    /// reads one byte per call, so nothing past the current line is taken from the stream.
    /// </summary>
    private async Task<int> ReadByteAsync(Stream stream)
    {
        var byteArray = new byte[1];
        if (await stream.ReadAsync(byteArray, 0, 1) == 0) return -1;
        return byteArray[0] & 0xff;
    }
    /// <summary>
    /// Returns the text without its terminator, plus a count that includes the CR but not the LF.
    /// For example, "ab\r\n" gives ("ab", 3), and an empty stream gives ("", 0). Any failure is
    /// rethrown wrapped with that count and the partial text.
    /// </summary>
    async Task<(string, int)> ReadLineAsync(Stream stream)
    {
        var bytesRead = 0;
        var stringBuilder = new StringBuilder();
        try
        {
            while (true)
            {
                var currentByte = await ReadByteAsync(stream);
                if (currentByte == -1) return (stringBuilder.ToString(), bytesRead);
                ++bytesRead;
                if (currentByte == '\r')
                {
                    currentByte = await ReadByteAsync(stream);
                    // A CR at end of stream (-1) also lands here.
                    if (currentByte != '\n') throw new Exception("Badly formatted line.");
                    return (stringBuilder.ToString(), bytesRead);
                }
                else stringBuilder.Append((char)currentByte);
            }
        }
        catch (Exception ex)
        {
            throw new ObfuscatedFailureException(bytesRead, stringBuilder.ToString(), ex);
        }
    }
    /// <summary>
    /// Reads chunks until a zero-size chunk, then skips trailer lines. For example,
    /// "5\r\nhello\r\n0\r\n\r\n" gives Payload "hello" and SortOrder [5].
    /// </summary>
    async Task ReadChunkedPayloadAsync(Stream stream, MessageEnvelope envelope)
    {
        var lines = new List<byte[]>();
        var totalLenth = 0;
        while (true)
        {
            var firstLine = await ReadLineAsync(stream);
            var partLength = int.Parse(firstLine.Item1, System.Globalization.NumberStyles.HexNumber);
            if (partLength == 0)
            {
                // End of stream yields an empty line, so this loop also stops there.
                while ((await ReadLineAsync(stream)).Item1.Length != 0) { }
                break;
            }
            // A hex size such as "FFFFFFFF" parses to -1 and is rejected here.
            if (partLength < 0) throw new Exception($"Invalid chunk length {firstLine.Item1}.");

            var thisPart = await ReadExactlyAsync(stream, partLength, "ChunkedReader");
            {
                var trailingLine = await ReadLineAsync(stream);
                if (trailingLine.Item1.Length != 0)
                    throw new Exception($"Expected empty newline after chunk.");
            }
            lines.Add(thisPart);
            // The checked addition throws OverflowException instead of wrapping past int.MaxValue.
            totalLenth = checked(totalLenth + thisPart.Length);
        }
        var dt = new byte[totalLenth];
        var parts = new int[lines.Count];
        var accu = 0;
        for(int i = 0; i < lines.Count; ++i)
        {
            var thisPart = lines[i];
            Array.Copy(thisPart, 0, dt, accu, thisPart.Length);
            parts[i] = thisPart.Length;
            accu += thisPart.Length;
        }
        envelope.Payload = dt;
        envelope.SortOrder = parts;
    }
    /// <summary>
    /// Returns null when nothing arrives, or when a connection reset occurs before the first line.
    /// </summary>
    public async Task<MessageEnvelope> ReadRecordAsync(Stream stream)
    {
        var result = new MessageEnvelope();
        {
            (string, int) r;
            try
            {
                r = await ReadLineAsync(stream);
            }
            catch (ObfuscatedFailureException ex)
            {
                if (ex.Code == 0 && IsConnectionReset(ex)) return null;
                throw;
            }
            result.Title = r.Item1; // Initial response line.
            // A count of 0 means end of stream before any byte. A bare "\r\n" counts 1, so it
            // still yields a record.
            if (r.Item2 == 0) return null;
        }
        while (true)
        {
            var line = (await ReadLineAsync(stream)).Item1;
            // ReadLineAsync never returns null text, and end of stream gives an empty line, which
            // ends the headers.
            if (line == null || line.Length == 0) break;
            result.AddHeader(line); // Header!
        }
        {
            var contentType = result.FindHeaderValue("Content-Type");
            if (contentType != null)
            {
                // Any Content-Type selects the chunked path. Non-image types throw
                // ArgumentException.
                if (!contentType.StartsWith("image/")) throw new ArgumentException($"Expected image mime-type, not {contentType}.");
                await ReadChunkedPayloadAsync(stream, result);
                return result;
            }
        }
        // Decoding raw response.
        var contentLength = result.FindHeaderValue("Content-Length");
        // A missing header means an empty body. NumberStyles.Number accepts a sign, so the
        // negative check below is needed.
        var partLength = contentLength == null ? 0 : int.Parse(contentLength, 
            System.Globalization.NumberStyles.Number);
        var totalLength = partLength;
        if (totalLength < 0) throw new Exception($"Invalid Content-Length {contentLength}.");
        // Read incrementally.
        var buffer = await ReadExactlyAsync(stream, totalLength, "ReadIntoByteArray");
        result.Payload = buffer;
        return result;
    }

    /// <summary>
    /// Copies through a buffer of at most 81920 bytes. A length of 0 returns an empty array without
    /// reading. A premature end throws, naming the reader and its position.
    /// </summary>
    private static async Task<byte[]> ReadExactlyAsync(Stream stream, int length, string reader)
    {
        using (var memory = new MemoryStream())
        {
            var buffer = new byte[Math.Min(length, 81920)];
            while (memory.Length < length)
            {
                var thisRead = await stream.ReadAsync(buffer, 0, (int)Math.Min(buffer.Length, length - memory.Length));
                if (thisRead <= 0) throw new Exception($"{reader} at {memory.Length} not read anything but expected {length}.");
                memory.Write(buffer, 0, thisRead);
            }
            return memory.ToArray();
        }
    }

    /// <summary>
    /// Walks the InnerException chain, recursing into every inner exception of an
    /// AggregateException. The walk stops at null or at a self-reference.
    /// </summary>
    private bool IsConnectionReset(Exception exception)
    {
        var current = exception;
        while (true)
        {
            if (current is SocketException && ((SocketException)current).SocketErrorCode == SocketError.ConnectionReset) return true;

            // check inner
            if (current is AggregateException)
            {
                var ag = (AggregateException)current;
                foreach (var xx in ag.InnerExceptions) if (IsConnectionReset(xx)) return true;
            }
            var inner = current.InnerException;
            if (inner == null || inner == current) break;
            current = inner;
        }
        return false;
    }
}
