/*
 * Turns text format strings into Xamarin.Forms values: font attributes, thickness, text
 * decorations, alignment, line-break mode and layout options. Each method is a standalone static
 * parser; the only shared state is the delimiter array used by ParseThickness. All comparisons are
 * ordinal and case-sensitive. The flag parsers look for tokens anywhere in the input and combine
 * what they find, while the enum parsers need an exact match against a TextFormat or
 * LayoutExpression constant and throw otherwise. A null argument throws in every method.
 */
using System;
using Xamarin.Forms;

internal static class ValueParsers
{
    /// <summary>
    /// Both parentheses act as separators, so the inner parentheses around names and values split
    /// the string into name/value pieces.
    /// </summary>
    private static char[] ATTRIBUTE_DELIMITER = new char[] { '(', ')' };

    /// <summary>
    /// Uses a substring test, so a string with both tokens yields Bold | Italic, and one with
    /// neither yields 0, which is FontAttributes.None.
    /// </summary>
    internal static FontAttributes ParseFontAttributes(string fontformat)
    {
        var bold = fontformat.IndexOf(TextFormat.BOLD, StringComparison.Ordinal) == -1 ? 0: FontAttributes.Bold;
        var italic = fontformat.IndexOf(TextFormat.ITALIC, StringComparison.Ordinal) == -1 ? 0: FontAttributes.Italic;
        return bold | italic;
    }

    /// <summary>
    /// Accepts either a single integer for all four sides or a parenthesised list of named sides
    /// such as "(left(10)top(5)right(10)bottom(5))".
    /// </summary>
    internal static Thickness ParseThickness(string marginStr)
    {
        // Needs more than two characters, so "()" falls through to int.Parse and throws a
        // FormatException.
        if (marginStr.Length > 2 && marginStr[0] == '(' && marginStr[marginStr.Length-1] == ')')
        {
            // For the example above the outer parentheses are dropped and the split gives
            // ["left","10","top","5","right","10","bottom","5"].
            var margintuples = marginStr.Substring(1, marginStr.Length - 2).Split(ATTRIBUTE_DELIMITER, StringSplitOptions.RemoveEmptyEntries);
            int? left = null;
            int? top = null;
            int? right = null;
            int? bottom = null;
            // Reads pieces as name then value; an odd count makes i + 1 run past the end and throw
            // IndexOutOfRangeException, and a non-integer value throws FormatException.
            for (int i = 0; i < margintuples.Length; i += 2)
            {
                var tuplename = margintuples[i];
                var value = int.Parse(margintuples[i + 1], System.Globalization.CultureInfo.InvariantCulture);
                // Names must be lower case exactly; a name given twice keeps its last value.
                if (tuplename.Equals("left", StringComparison.Ordinal))
                {
                    left = value;
                }
                else if (tuplename.Equals("top", StringComparison.Ordinal))
                {
                    top = value;
                }
                else if (tuplename.Equals("right", StringComparison.Ordinal))
                {
                    right = value;
                }
                else if (tuplename.Equals("bottom", StringComparison.Ordinal))
                {
                    bottom = value;
                }
                else
                {
                    throw new ArgumentException("Invalid Margin Tuple : "+marginStr + " contains invalid tuple : ");
                }
            }
            // All four sides are required even though each name/value pair is optional in the
            // loop.
            if (!left.HasValue || !top.HasValue || !right.HasValue || !bottom.HasValue)
            {
                throw new ArgumentException("Invalid Margin : " + marginStr +"  should contain values for all 4 borders");
            }
            return new Thickness(left.Value, top.Value, right.Value, bottom.Value);
        }
        else
        {
            // Plain form, e.g. "8" gives a thickness of 8 on every side; the invariant culture
            // keeps the parse independent of device locale.
            var val = int.Parse(marginStr, System.Globalization.CultureInfo.InvariantCulture);
            return new Thickness(val);
        }
    }

    internal static TextDecorations ParseTextDecorations(string textdecorationstr)
    {
        // Works like ParseFontAttributes: both tokens give Underline | Strikethrough, neither
        // gives None.
        var underlineAttribute = textdecorationstr.IndexOf(TextFormat.UNDERLINE, StringComparison.Ordinal) != -1 ? TextDecorations.Underline : TextDecorations.None;
        var strikeThroughAttribute =  textdecorationstr.IndexOf(TextFormat.STRIKETHROUGH, StringComparison.Ordinal) != -1 ? TextDecorations.Strikethrough : TextDecorations.None;
        return underlineAttribute | strikeThroughAttribute;
    }

    /// <summary>
    /// Only the three TextFormat alignment constants are accepted; any other text, including a case
    /// variant, throws.
    /// </summary>
    internal static TextAlignment ParseTextAlignment(string alignment)
    {
        if (alignment.Equals(TextFormat.TA_START,StringComparison.Ordinal))
        {
            return TextAlignment.Start;
        }
        if (alignment.Equals(TextFormat.TA_CENTER, StringComparison.Ordinal))
        {
            return TextAlignment.Center;
        }
        if (alignment.Equals(TextFormat.TA_END, StringComparison.Ordinal))
        {
            return TextAlignment.End;
        }
        throw new Exception("Invalid Text Alignment: " + alignment);
    }


    /// <summary>
    /// Maps the six TextFormat overflow constants to the three truncation modes and the three wrap
    /// modes; anything else throws.
    /// </summary>
    internal static LineBreakMode ParseLineBreakMode(string overflowliteral)
    {
        if (overflowliteral.Equals(TextFormat.HEAD, StringComparison.Ordinal))
        {
            return LineBreakMode.HeadTruncation;
        }
        if (overflowliteral.Equals(TextFormat.MIDDLE, StringComparison.Ordinal))
        {
            return LineBreakMode.MiddleTruncation;
        }
        if (overflowliteral.Equals(TextFormat.TAIL, StringComparison.Ordinal))
        {
            return LineBreakMode.TailTruncation;
        }
        if (overflowliteral.Equals(TextFormat.CHARWRAP, StringComparison.Ordinal))
        {
            return LineBreakMode.CharacterWrap;
        }
        if (overflowliteral.Equals(TextFormat.NOWRAP, StringComparison.Ordinal))
        {
            return LineBreakMode.NoWrap;
        }
        if (overflowliteral.Equals(TextFormat.WORDWRAP, StringComparison.Ordinal))
        {
            return LineBreakMode.WordWrap;
        }
        throw new Exception("Invalid Textoverflow : " + overflowliteral);
    }

    /// <summary>
    /// Maps the eight LayoutExpression constants, the four alignments with and without expand, to
    /// the matching LayoutOptions; anything else throws.
    /// </summary>
    internal static LayoutOptions ParseLayoutOptions(string fillexpression)
    {
        if (fillexpression.Equals(LayoutExpression.START, StringComparison.Ordinal))
        {
            return LayoutOptions.Start;
        }
        if (fillexpression.Equals(LayoutExpression.CENTER, StringComparison.Ordinal))
        {
            return LayoutOptions.Center;
        }
        if (fillexpression.Equals(LayoutExpression.END, StringComparison.Ordinal))
        {
            return LayoutOptions.End;
        }
        if (fillexpression.Equals(LayoutExpression.FILL, StringComparison.Ordinal))
        {
            return LayoutOptions.Fill;
        }
        if (fillexpression.Equals(LayoutExpression.STARTANDEXPAND, StringComparison.Ordinal))
        {
            return LayoutOptions.StartAndExpand;
        }
        if (fillexpression.Equals(LayoutExpression.CENTERANDEXPAND, StringComparison.Ordinal))
        {
            return LayoutOptions.CenterAndExpand;
        }
        if (fillexpression.Equals(LayoutExpression.ENDANDEXPAND, StringComparison.Ordinal))
        {
            return LayoutOptions.EndAndExpand;
        }
        if (fillexpression.Equals(LayoutExpression.FILLANDEXPAND, StringComparison.Ordinal))
        {
            return LayoutOptions.FillAndExpand;
        }
        throw new Exception("Invalidfill Literal: " + fillexpression);
    }
}
