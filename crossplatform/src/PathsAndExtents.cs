/// <summary>
/// Turns a path into a canonical string, builds sorted sets of (index, total) extents that can be
/// merged and compared, and computes 31-multiplier string hashes. NormalizePath does a fixed run of
/// text replacements, removes characters and adds prefixes, and ToCanonicalPath appends a suffix.
/// ExtentSet sorts its pairs once in the constructor, and Union, IsIdenticalTo and IsCoveredBy all
/// rely on that order. StringHash is independent and shares no state.
/// </summary>
internal static class PathNormalizer
{
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static string ToCanonicalPath(string path)
    {
        // The suffix and all other literals come from Module lookups, so the exact output text is
        // fixed there and not in this class.
        return NormalizePath(path) + Module.ad<string>(-1282871934);
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static string NormalizePath(string path)
    {
        // Only WPF and UWP count as desktop here, and only they get the extra replacement and the
        // drive-letter prefix.
        bool isDesktop = syrinex.platform.PlatformSupport.CurrentPlatformKind == syrinex.platform.PlatformKind.WPF || syrinex.platform.PlatformSupport.CurrentPlatformKind == syrinex.platform.PlatformKind.UWP;
        System.String result = path;
        // These two replacements run on every platform and in this order, so a later replacement
        // sees the output of the earlier one.
        result = result.Replace(Module.w<string>(-1583195372), Module.r<string>(1938824280));
        result = result.Replace(Module.ae<string>(1047391199), Module.v<string>(-2129863539));
        if (isDesktop)
        {
            result = result.Replace(Module.aa<string>(-1354788263), Module.w<string>(-533692328));
        }

        // Each pass drops the single character at the first match and searches again from the
        // start, so the loop ends only when IndexOf returns -1.
        while (true)
        {
            int index = result.IndexOf(Module.u<string>(1284017227), System.StringComparison.Ordinal);
            if (index == -1)
            {
                break;
            }

            result = result.Substring(0, index) + result.Substring(index + 1);
        }

        // The length check keeps result[1] in range. An input such as "C:x" gets the drive prefix,
        // while "1:x" does not because its first character is not an ASCII letter.
        if (isDesktop && result.Length >= 2 && result[1] == ':')
        {
            char drive = result[0];
            if ((drive >= 'A' && drive <= 'Z') || (drive >= 'a' && drive <= 'z'))
            {
                result = Module.ad<string>(1515567937) + result;
            }
        }

        // This prefix is added last, so it sits in front of any drive prefix added above.
        result = Module.u<string>(2081276317) + result;
        return result;
    }
}
internal class ExtentSet
{
    /// <summary>
    /// Holds (index, total) pairs in ascending order once the constructor has run; the merge and
    /// coverage walks below depend on that order.
    /// </summary>
    private System.ValueTuple<int, long>[] _extents;
    /// <summary>
    /// Sum of every Total, used only by the equal-length case of IsCoveredBy.
    /// </summary>
    private long _total;
    internal ExtentSet(System.Collections.Generic.List<AddressResult> results)
    {
        _extents = (new System.ValueTuple<int, long>[System.Linq.Enumerable.Count(results)]);
        _total = 0;
        for (int i = 0; i < _extents.Length; i++)
        {
            AddressResult result = results[i];
            _extents[i] = (new System.ValueTuple<int, long>((int) result.Index, result.Total));
            _total += result.Total;
        }

        // The default ValueTuple comparison orders by Item1 and then by Item2, so pairs with equal
        // indexes end up next to each other, the smaller total first.
        System.Array.Sort(_extents);
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public override string ToString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append(Module.z<string>(-782994119));
        for (int i = 0; i < _extents.Length; i++)
        {
            // Each pair is written with Module-supplied separators around the index and the total,
            // between the fixed opening and closing strings.
            builder.Append(Module.v<string>(-620075728)).Append(_extents[i].Item1).Append(Module.ad<string>(-1463865313)).Append(_extents[i].Item2).Append(Module.ac<string>(-2094398323));
        }

        builder.Append(Module.ac<string>(36832595));
        return builder.ToString();
    }
    /// <summary>
    /// Works like a merge step over both sorted arrays: the smaller index is taken first, and equal
    /// indexes give one entry with the larger total. For example, {(1,5),(3,2)} and {(3,7),(4,1)}
    /// give (1,5),(3,7),(4,1).
    /// </summary>
    internal static MetricsSnapshot[] Union(ExtentSet first, ExtentSet second)
    {
        System.Collections.Generic.List<MetricsSnapshot> merged = new System.Collections.Generic.List<MetricsSnapshot>(first._extents.Length + second._extents.Length);
        int firstPos = 0;
        int secondPos = 0;
        while (true)
        {
            int firstIndex, secondIndex;
            MetricsSnapshot combined;
            // Once one side runs out, the rest of the other side is copied as it is, and the loop
            // stops.
            if (firstPos == first._extents.Length)
            {
                for (; secondPos < second._extents.Length;secondPos++)
                {
                    MetricsSnapshot tail = new MetricsSnapshot();
                    tail.Index = second._extents[secondPos].Item1;
                    tail.Total = second._extents[secondPos].Item2;
                    merged.Add(tail);
                }

                break;
            }

            if (secondPos == second._extents.Length)
            {
                for (; firstPos < first._extents.Length;firstPos++)
                {
                    MetricsSnapshot tail = new MetricsSnapshot();
                    tail.Index = first._extents[firstPos].Item1;
                    tail.Total = first._extents[firstPos].Item2;
                    merged.Add(tail);
                }

                break;
            }

            firstIndex = first._extents[firstPos].Item1;
            secondIndex = second._extents[secondPos].Item1;
            if (firstIndex < secondIndex)
            {
                MetricsSnapshot fromFirst = new MetricsSnapshot();
                fromFirst.Index = firstIndex;
                fromFirst.Total = first._extents[firstPos].Item2;
                merged.Add(fromFirst);
                firstPos++;
            }
            else if (firstIndex > secondIndex)
            {
                MetricsSnapshot fromSecond = new MetricsSnapshot();
                fromSecond.Index = secondIndex;
                fromSecond.Total = second._extents[secondPos].Item2;
                merged.Add(fromSecond);
                secondPos++;
            }
            else
            {
                combined = new MetricsSnapshot();
                combined.Index = firstIndex;
                combined.Total = first._extents[firstPos].Item2 > second._extents[secondPos].Item2 ? first._extents[firstPos].Item2 : second._extents[secondPos].Item2;
                merged.Add(combined);
                firstPos++;
                secondPos++;
            }
        }

        return merged.ToArray();
    }
    /// <summary>
    /// Compares element by element and ignores _total, which follows from the same pairs anyway.
    /// Because both arrays are sorted, equal sets of pairs compare equal whatever the input order
    /// was.
    /// </summary>
    internal bool IsIdenticalTo(ExtentSet other)
    {
        if (other._extents.Length != _extents.Length)
        {
            return false;
        }

        for (int i = 0; i < _extents.Length; i++)
        {
            System.ValueTuple<int, long> theirs = other._extents[i];
            System.ValueTuple<int, long> mine = _extents[i];
            if (theirs.Item1 != mine.Item1 || theirs.Item2 != mine.Item2)
            {
                return false;
            }
        }

        return true;
    }
    internal bool IsCoveredBy(ExtentSet other)
    {
        if (other._extents.Length < _extents.Length)
        {
            return false;
        }

        // With equal lengths, the index sequences must match and every total must be at least as
        // large. The total sum must also be strictly larger, so an identical set is not covered,
        // and two empty sets return false.
        if (other._extents.Length == _extents.Length)
        {
            for (int i = 0; i < _extents.Length; i++)
            {
                if (other._extents[i].Item1 != _extents[i].Item1)
                {
                    return false;
                }

                if (other._extents[i].Item2 < _extents[i].Item2)
                {
                    return false;
                }
            }

            return other._total > _total;
        }

        // The other set is longer, so index 0 exists. otherPos moves forward past smaller indexes
        // and is not advanced after a match.
        int otherPos = 0;
        for (int i = 0; i < _extents.Length; i++)
        {
            while (other._extents[otherPos].Item1 < _extents[i].Item1)
            {
                if (++otherPos == other._extents.Length)
                {
                    return false;
                }
            }

            if (other._extents[otherPos].Item1 != _extents[i].Item1)
            {
                return false;
            }

            // For example, this {(2,4)} against other {(1,9),(2,6)} skips 1, matches 2 with 6 ≥ 4
            // and returns true. An empty set is covered by any longer one.
            if (other._extents[otherPos].Item2 < _extents[i].Item2)
            {
                return false;
            }
        }

        return true;
    }
}
internal static class StringHash
{
    /// <summary>
    /// Polynomial hash where hash = 31*hash + char. For example, "ab" gives 31*97+98 = 3105.
    /// Overflow wraps in C#'s default unchecked context, and an empty string gives 0.
    /// </summary>
    internal static int ComputeHash(string text)
    {
        int hash = 0;
        for (int length = text.Length, i = 0; i < length; i++)
        {
            hash = 31 * hash + text[i];
        }

        return hash;
    }
    /// <summary>
    /// Chains the same hash across every element with no separator, so {"ab","c"} and {"a","bc"}
    /// both hash like "abc". An empty array gives 0.
    /// </summary>
    internal static int ComputeHash(string[] texts)
    {
        int hash = 0;
        for (int i = 0; i < texts.Length; i++)
        {
            string text = texts[i];
            for (int length = text.Length, j = 0; j < length; j++)
            {
                hash = 31 * hash + text[j];
            }
        }

        return hash;
    }
    /// <summary>
    /// Continues from a given seed, so ComputeHash(ComputeHash("ab"), "c") equals
    /// ComputeHash("abc"), and a seed of 0 matches the single-string overload.
    /// </summary>
    internal static int ComputeHash(int seed, string text)
    {
        int hash = seed;
        for (int length = text.Length, i = 0; i < length; i++)
        {
            hash = 31 * hash + text[i];
        }

        return hash;
    }
}
