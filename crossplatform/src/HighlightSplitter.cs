/*
 * Splits a string into plain and highlighted parts, with highlighted ones flagged true.
 * SplitHighlights collects every position where either start marker occurs, using _FindStart. It
 * then walks those positions, and _FindEnd decides where each highlight stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

internal class HighlightSplitter
{
    private static readonly char[] _EndChars = Module.ae<char[]>(-978008104);
    private static readonly char[] _TrailingChars = Module.ac<char[]>(-174829549);

    internal static List<(string txt, bool url)> SplitHighlights(string text)
    {
        var parts = new List<(string txt, bool url)>();
        var starts = new List<int>();
        // Advancing one past each hit collects every occurrence, overlapping ones included;
        // _FindStart returns the text length to end the loop. Empty text yields one empty plain
        // part.
        for (var pos = _FindStart(text, 0); pos < text.Length; pos = _FindStart(text, pos + 1))
        {
            starts.Add(pos);
        }

        if (starts.Count == 0)
        {
            parts.Add((text, false));
            return parts;
        }

        int last = 0;
        // A start lying inside an earlier highlight would make start less than last, so such
        // starts are skipped.
        foreach (var start in starts)
        {
            if (start < last) continue;
            var end = _FindEnd(text, start);
            // A highlight at position 0, or directly after another, first adds an empty plain
            // part.
            parts.Add((text.Substring(last, start - last), false));
            parts.Add((text.Substring(start, end - start), true));
            last = end;
        }

        if (last < text.Length)
        {
            parts.Add((text.Substring(last), false));
        }
        return parts;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static int _FindStart(string text, int from)
    {
        if (from >= text.Length) return text.Length;

        var first = text.IndexOf(Module.v<string>(1193072104), from, StringComparison.Ordinal);
        var second = text.IndexOf(Module.r<string>(692830499), from, StringComparison.Ordinal);
        if (first == -1) first = text.Length;
        if (second == -1) second = text.Length;
        return first < second ? first : second;
    }

    private static int _FindEnd(string text, int start)
    {
        var end = text.IndexOfAny(_EndChars, start);
        if (end == -1) end = text.Length;

        // The highlight ends at the first end character or at the text end, minus one character if
        // it is in _TrailingChars. Example: start 4, end character at 12 and a trailing character
        // at 11 give a highlight of 4 to 10.
        if (_TrailingChars.Contains(text[end - 1])) end--;
        return end;
    }
}
