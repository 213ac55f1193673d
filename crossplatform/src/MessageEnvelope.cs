using System;
using System.Collections.Generic;

/// <summary>
/// One record read from a peer's stream (RecordStreamReader): its first line, its header lines, and its payload with
/// the lengths of the chunks it came in (SortOrder; null when it came in one piece).
/// </summary>
internal class MessageEnvelope
{
    private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

    internal string Title;
    internal byte[] Payload;
    internal int[] SortOrder;

    /// <summary>Takes a "Name: value" line; a line without a colon is a name with an empty value.</summary>
    internal void AddHeader(string line)
    {
        int colon = line.IndexOf(':');
        headers.Add(colon < 0
            ? new KeyValuePair<string, string>(line.Trim(), "")
            : new KeyValuePair<string, string>(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim()));
    }

    /// <summary>The value of the first header of that name (names compare without case), or null.</summary>
    internal string FindHeaderValue(string name)
    {
        foreach (KeyValuePair<string, string> header in headers)
        {
            if (string.Equals(header.Key, name, StringComparison.OrdinalIgnoreCase))
            {
                return header.Value;
            }
        }
        return null;
    }
}
