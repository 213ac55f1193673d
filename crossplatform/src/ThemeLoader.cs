/*
 * Reads a theme settings file line by line, either from a manifest resource in an assembly or from
 * a theme folder under the local app data folder, and stores each entry in a dictionary chosen by
 * its type word. Each line is lowercased and split into a key, a type and a value. A trailing '#'
 * comment is removed, unless the '#' starts the value. ParseEntry then turns the value into a
 * Color, a number, a Thickness or a Xamarin.Forms enum. All loading happens in the constructor, so
 * construction either finishes with every line stored or throws. After that, each Get method takes
 * a list of candidate keys and returns the value of the first key present in its dictionary, or
 * null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Xamarin.Forms;
using System.Runtime.CompilerServices;

/// <summary>
/// Holds one dictionary per entry type. Every stored key comes from a lowercased line, and the
/// dictionaries use the default case-sensitive comparer, so lookups must pass lowercase keys to
/// find anything.
/// </summary>
internal class ThemeLoader
{
    /// <summary>
    /// Set only when the constructor is told the inputs are embedded. OpenResource dereferences it
    /// with the null-forgiving operator on its Settings.IsSelected branch, so that branch relies on
    /// this field having been set.
    /// </summary>
    private Assembly? resourceAssembly;
    /// <summary>
    /// Put directly in front of the dotted resource specifier to form the manifest resource name.
    /// </summary>
    private string? resourcePrefix;

    /// <summary>
    /// Built from the theme name and the embedded flag. OpenResource reads IsSelected to choose
    /// between manifest resources and the file system, and uses Label as the theme folder name.
    /// </summary>
    internal LabeledFlag Settings { get; private set; }

    /// <summary>
    /// Each dictionary maps a lowercase key to a value parsed by ParseEntry. When a key appears
    /// twice with the same type, the value from the later line replaces the earlier one.
    /// </summary>
    private readonly Dictionary<string, Color> primaryColors = new();
    private readonly Dictionary<string, Color> secondaryColors = new();
    private readonly Dictionary<string, Color> tertiaryColors = new();
    private readonly Dictionary<string, Color> textColors = new();
    private readonly Dictionary<string, Color> cardBackgroundColors = new();
    private readonly Dictionary<string, int> sizes = new();
    private readonly Dictionary<string, FontAttributes> fontAttributes = new();
    private readonly Dictionary<string, Thickness> margins = new();
    private readonly Dictionary<string, Thickness> paddings = new();
    private readonly Dictionary<string, TextDecorations> textDecorations = new();
    private readonly Dictionary<string, double> fontSizes = new();
    private readonly Dictionary<string, double> doubleSizes = new();
    private readonly Dictionary<string, TextAlignment> horizontalTextAlignments = new();
    private readonly Dictionary<string, TextAlignment> verticalTextAlignments = new();
    private readonly Dictionary<string, string> texts = new();
    private readonly Dictionary<string, int> gridRows = new();
    private readonly Dictionary<string, int> gridColumns = new();
    private readonly Dictionary<string, LineBreakMode> lineBreakModes = new();
    private readonly Dictionary<string, double> inputWidths = new();
    private readonly Dictionary<string, LayoutOptions> horizontalLayoutOptions = new();
    private readonly Dictionary<string, LayoutOptions> verticalLayoutOptions = new();
    private readonly Dictionary<string, int> menuInputLengths = new();
    private readonly Dictionary<string, Color> lightAccentColors = new();
    private readonly Dictionary<string, Color> darkAccentColors = new();
    private readonly Dictionary<string, double> serverViewLineHeights = new();
    private readonly Dictionary<string, Color> reservedColorsA = new();
    private readonly Dictionary<string, Color> reservedColorsB = new();
    private readonly Dictionary<string, Color> reservedColorsC = new();
    private readonly Dictionary<string, Color> pageBackgroundColors = new();
    private readonly Dictionary<string, Color> errorColors = new();
    private readonly Dictionary<string, Color> errorAccentColors = new();
    private readonly Dictionary<string, int> headerMargins = new();
    private readonly Dictionary<string, int> supportButtonMargins = new();
    // The entries ThemeManager styles controls and UIConstants with (see the tables below ParseEntry).
    private readonly Dictionary<string, Color> backgroundColors = new();
    private readonly Dictionary<string, Color> borderColors = new();
    private readonly Dictionary<string, Color> disabledTextColors = new();
    private readonly Dictionary<string, Color> disabledBackgroundColors = new();
    private readonly Dictionary<string, Color> disabledBorderColors = new();
    private readonly Dictionary<string, Color> placeholderColors = new();
    private readonly Dictionary<string, Color> titleColors = new();
    private readonly Dictionary<string, Color> boxColors = new();
    private readonly Dictionary<string, Color> switchOnColors = new();
    private readonly Dictionary<string, Color> switchOffColors = new();
    private readonly Dictionary<string, int> minWidths = new();
    private readonly Dictionary<string, int> minHeights = new();
    private readonly Dictionary<string, int> cornerRadii = new();
    private readonly Dictionary<string, double> opacities = new();
    private readonly Dictionary<string, double> characterSpacings = new();
    private readonly Dictionary<string, double> lineHeights = new();
    private readonly Dictionary<string, double> borderWidths = new();
    private readonly Dictionary<string, string> fontFamilies = new();

    /// <summary>
    /// Loads and parses the whole settings file before returning. A malformed line throws an
    /// Exception whose message names the theme and the raw line.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal ThemeLoader(
        string themeName,
        bool inputsEmbeddedInAssembly)
    {
        Settings = new(themeName, inputsEmbeddedInAssembly);
        if (inputsEmbeddedInAssembly)
        {
            // The assembly and name prefix are set only in the embedded case. Otherwise they stay
            // null.
            resourceAssembly = syrinex.EmbeddedResources.GetEmbeddedResourceAssembly();
            resourcePrefix = "Moonlight.Shared.App.Themes." + themeName + ".ressarc";
        }

        // The resource name is fixed and does not depend on themeName. When OpenResource returns
        // null for a missing file or resource, the StreamReader constructor throws
        // ArgumentNullException.
        using (Stream stream = OpenResource("TitaniumLunarLigh.AA" + 'T' + "b" + "res"))
        using (StreamReader reader = new StreamReader(stream))
        {
            // Reads until ReadLine returns null at the end of the stream. Lines are handled one at
            // a time, so their order matters only for repeated key and type pairs, where the later
            // line wins.
            while (true)
            {
                string? rawLine = reader.ReadLine();
                if (rawLine is null)
                {
                    break;
                }

                // Lowercasing the whole line makes type matching in ParseEntry case-insensitive.
                // It also lowercases keys and values, including string.text and font family
                // values.
                string line = rawLine.ToLowerInvariant();

                // The first '#' is treated as the start of a comment, and only the text before it
                // is split.
                int commentStart = line.IndexOf('#');
                // The split yields at most three parts, so the third part keeps any later spaces
                // inside the value. Runs of spaces or tabs between fields produce no empty
                // entries.
                string[] parts = (commentStart == -1 ? line : line.Substring(0, commentStart)).Split(separators, 3, StringSplitOptions.RemoveEmptyEntries);
                // Blank lines and lines holding only a comment yield no parts and are skipped.
                if (parts.Length == 0)
                {
                    continue;
                }

                // Two parts plus a '#' means the '#' began the value, as with a hex color. For
                // example, 'accent color.primary #3366cc # note' splits to
                // ['accent','color.primary'], and the value is rebuilt from the first '#' up to
                // the second.
                if (parts.Length == 2 && commentStart != -1)
                {
                    // Looks for a second '#' after the first. It searches the lowercased raw line,
                    // which has the same characters as line, so the offsets line up.
                    int fullLineCommentStart = rawLine.ToLowerInvariant().IndexOf('#', commentStart + 1);

                    // With no second '#', the value runs to the end of the line. Otherwise it
                    // stops just before the second '#', so '#3366cc # note' becomes '#3366cc '
                    // before trimming.
                    string trimmedLine = fullLineCommentStart == -1
                        ? line.Substring(commentStart)
                        : line.Substring(commentStart, fullLineCommentStart - commentStart);

                    Array.Resize(ref parts, 3);
                    // Trimming removes the spaces and tabs left before the trailing comment,
                    // giving '#3366cc'.
                    parts[2] = trimmedLine.Trim(separators);
                }

                // Any count other than three is a parse error, for example a key with no type, or
                // a key and type with no value and no '#'.
                if (parts.Length != 3)
                {
                    throw new Exception("Error parsing " + themeName + ".ressarc on line: " + rawLine);
                }

                // Any exception from ParseEntry, such as bad hex, a bad number or a ValueParsers
                // failure, is replaced by one naming the theme and the raw, un-lowercased line.
                // The original exception is not attached.
                try
                {
                    string key  = parts[0];
                    string type = parts[1];
                    string val  = parts[2];

                    ParseEntry(key, type, val);
                }
                catch (Exception)
                {
                    throw new Exception("Error parsing " + themeName + ".ressarc on line: " + rawLine);
                }
            }
        }
    }

    /// <summary>
    /// Returns an open stream that the caller must dispose, or null when the file or resource does
    /// not exist.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal Stream? OpenResource(string resourceSpecifier)
    {
        if (Settings.IsSelected)
        {
            // Slashes become dots to match manifest resource naming, so 'fonts/a.ttf' becomes the
            // prefix followed by 'fonts.a.ttf'. GetManifestResourceStream returns null when no
            // resource has that name.
            string manifestResourceStreamName = resourcePrefix + resourceSpecifier.Replace('/', '.');
            return resourceAssembly!.GetManifestResourceStream(manifestResourceStreamName);
        }
        else
        {
            // Builds LocalAppDataFolder/Themes/<Settings.Label>/<specifier>. The specifier is used
            // as a relative path, so it may contain subfolders.
            string fileAbsolutePath = Path.Combine(syrinex.platform.PlatformSupport.LocalAppDataFolder, "Themes", Settings.Label, resourceSpecifier);

            // A missing file yields null here instead of a FileNotFoundException from the
            // FileStream constructor.
            if (!File.Exists(fileAbsolutePath))
            {
                return null;
            }

            // FileShare.None stops any other open of the file, including reads, until this stream
            // is disposed.
            return new FileStream(fileAbsolutePath, FileMode.Open, FileAccess.Read, FileShare.None);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ParseEntry(string key, string type, string val)
    {
        // Exact matching keeps 'color.text.disabled' from ColorTable apart from 'color.text'
        // below.
        if (ColorTable(type) is { } colorTable)
        {
            // The value here is normally the '#'-prefixed text that the constructor rebuilt after
            // the comment split.
            colorTable[key] = Color.FromHex(val);
            return;
        }

        if (IntegerTable(type) is { } integerTable)
        {
            // Invariant culture fixes the number format whatever the device locale is. A
            // non-integer or out-of-range value throws.
            integerTable[key] = int.Parse(val, CultureInfo.InvariantCulture);
            return;
        }

        if (DoubleTable(type) is { } doubleTable)
        {
            // Invariant culture makes '.' the decimal point, so '1.5' parses as 1.5 even under a
            // locale that uses ','.
            doubleTable[key] = double.Parse(val, CultureInfo.InvariantCulture);
            return;
        }

        if (type.Equals("string.font.family", StringComparison.Ordinal))
        {
            // Stored as lowercased text, because the whole line was lowercased before splitting.
            fontFamilies[key] = val;
            return;
        }

        if (type.Equals("color.primary", StringComparison.Ordinal))
        {
            Color clr = Color.FromHex(val);
            primaryColors[key] = clr;
            return;
        }

        if (type.Equals("color.secondary", StringComparison.Ordinal))
        {
            Color clr = Color.FromHex(val);
            secondaryColors[key] = clr;
            return;
        }

        if (type.Equals("color.tertiary", StringComparison.Ordinal))
        {
            Color clr = Color.FromHex(val);
            tertiaryColors[key] = clr;
            return;
        }

        if (type.Equals("color.text", StringComparison.Ordinal))
        {
            Color clr = Color.FromHex(val);
            textColors[key] = clr;
            return;
        }

        if (type.Equals("integer.size", StringComparison.Ordinal))
        {
            int col = int.Parse(val, CultureInfo.InvariantCulture);
            sizes[key] = col;
            return;
        }

        if (type.Equals("font.attributes", StringComparison.Ordinal))
        {
            // ValueParsers turns the lowercase text into the Xamarin.Forms enum, and the spellings
            // it accepts are defined there.
            FontAttributes attr = ValueParsers.ParseFontAttributes(val);
            fontAttributes[key] = attr;
            return;
        }

        if (type.Equals("thickness.margin", StringComparison.Ordinal))
        {
            // Margins and paddings both use ParseThickness and differ only in which dictionary
            // receives the result.
            Thickness tk = ValueParsers.ParseThickness(val);
            margins[key] = tk;
            return;
        }

        if (type.Equals("thickness.padding", StringComparison.Ordinal))
        {
            Thickness tk = ValueParsers.ParseThickness(val);
            paddings[key] = tk;
            return;
        }

        if (type.Equals("text.decorations", StringComparison.Ordinal))
        {
            TextDecorations td = ValueParsers.ParseTextDecorations(val);
            textDecorations[key] = td;
            return;
        }

        // Font sizes, double sizes, input widths and server view line heights are parsed the same
        // way but kept in separate dictionaries. The same key can therefore hold a different value
        // under each type.
        if (type.Equals("double.font.size", StringComparison.Ordinal))
        {
            double dbl = double.Parse(val, CultureInfo.InvariantCulture);
            fontSizes[key] = dbl;
            return;
        }

        if (type.Equals("double.size", StringComparison.Ordinal))
        {
            double dbl = double.Parse(val, CultureInfo.InvariantCulture);
            doubleSizes[key] = dbl;
            return;
        }

        if (type.Equals("text.alignment.horizontal", StringComparison.Ordinal))
        {
            TextAlignment alignment = ValueParsers.ParseTextAlignment(val);
            horizontalTextAlignments[key] = alignment;
            return;
        }

        if (type.Equals("text.alignment.vertical", StringComparison.Ordinal))
        {
            TextAlignment alignment = ValueParsers.ParseTextAlignment(val);
            verticalTextAlignments[key] = alignment;
            return;
        }

        // Text values keep their inner spaces because the split allowed at most three parts.
        if (type.Equals("string.text", StringComparison.Ordinal))
        {
            texts[key] = val;
            return;
        }

        // Grid rows and columns are stored as parsed, and any integer, including a negative one,
        // is accepted.
        if (type.Equals("integer.grid.row", StringComparison.Ordinal))
        {
            int row = int.Parse(val, CultureInfo.InvariantCulture);
            gridRows[key] = row;
            return;
        }

        if (type.Equals("integer.grid.column", StringComparison.Ordinal))
        {
            int row = int.Parse(val, CultureInfo.InvariantCulture);
            gridColumns[key] = row;
            return;
        }

        if (type.Equals("label.linebreakmode", StringComparison.Ordinal))
        {
            LineBreakMode lbm = ValueParsers.ParseLineBreakMode(val);
            lineBreakModes[key] = lbm;
            return;
        }

        if (type.Equals("double.input.width", StringComparison.Ordinal))
        {
            double dbl = double.Parse(val, CultureInfo.InvariantCulture);
            inputWidths[key] = dbl;
            return;
        }

        // These two type words are 'alignmenthorizontal' and 'alignmentvertical', with no dot
        // before the direction.
        if (type.Equals("layoutoptions.alignmenthorizontal", StringComparison.Ordinal))
        {
            LayoutOptions lot = ValueParsers.ParseLayoutOptions(val);
            horizontalLayoutOptions[key] = lot;
            return;
        }

        if (type.Equals("layoutoptions.alignmentvertical", StringComparison.Ordinal))
        {
            LayoutOptions lot = ValueParsers.ParseLayoutOptions(val);
            verticalLayoutOptions[key] = lot;
            return;
        }

        if (type.Equals("integer.menu.input.length", StringComparison.Ordinal))
        {
            int lot = int.Parse(val, CultureInfo.InvariantCulture);
            menuInputLengths[key] = lot;
            return;
        }

        if (type.Equals("color.accent.light", StringComparison.Ordinal))
        {
            Color clr = Color.FromHex(val);
            lightAccentColors[key] = clr;
            return;
        }

        if (type.Equals("color.accent.dark", StringComparison.Ordinal))
        {
            Color clr = Color.FromHex(val);
            darkAccentColors[key] = clr;
            return;
        }

        if (type.Equals("double.server.view.line.height", StringComparison.Ordinal))
        {
            double dbl = double.Parse(val, CultureInfo.InvariantCulture);
            serverViewLineHeights[key] = dbl;
            return;
        }

        if (type.Equals("color.page.background", StringComparison.Ordinal))
        {
            Color clr = Color.FromHex(val);
            pageBackgroundColors[key] = clr;
            return;
        }

        if (type.Equals("color.card.background", StringComparison.Ordinal))
        {
            Color clr = Color.FromHex(val);
            cardBackgroundColors[key] = clr;
            return;
        }

        // 'color.error' and 'color.error.accent' are separate types, and ordinal equality never
        // lets one match the other.
        if (type.Equals("color.error", StringComparison.Ordinal))
        {
            Color clr = Color.FromHex(val);
            errorColors[key] = clr;
            return;
        }

        if (type.Equals("color.error.accent", StringComparison.Ordinal))
        {
            Color clr = Color.FromHex(val);
            errorAccentColors[key] = clr;
            return;
        }

        if (type.Equals("integer.header.margin", StringComparison.Ordinal))
        {
            int clr = int.Parse(val, CultureInfo.InvariantCulture);
            headerMargins[key] = clr;
            return;
        }

        // This is the last fixed type. A type word that matches no branch leaves the method here
        // with nothing stored.
        if (type.Equals("integer.support.button.margin", StringComparison.Ordinal))
        {
            int clr = int.Parse(val, CultureInfo.InvariantCulture);
            supportButtonMargins[key] = clr;
            return;
        }
    }

    /// <summary>
    /// Maps a color type word to its dictionary. Any other type returns null, so ParseEntry moves
    /// on to the next group.
    /// </summary>
    private Dictionary<string, Color>? ColorTable(string type) => type switch
    {
        "color.background" => backgroundColors,
        "color.border" => borderColors,
        "color.text.disabled" => disabledTextColors,
        "color.background.disabled" => disabledBackgroundColors,
        "color.border.disabled" => disabledBorderColors,
        "color.placeholder" => placeholderColors,
        "color.title" => titleColors,
        "color.box" => boxColors,
        "color.switch.on" => switchOnColors,
        "color.switch.off" => switchOffColors,
        _ => null,
    };

    /// <summary>
    /// Adding an integer type here also needs a dictionary field and a matching Get method to read
    /// it back.
    /// </summary>
    private Dictionary<string, int>? IntegerTable(string type) => type switch
    {
        "integer.min.width" => minWidths,
        "integer.min.height" => minHeights,
        "integer.corner.radius" => cornerRadii,
        _ => null,
    };

    /// <summary>
    /// Double types listed here are parsed with invariant culture in ParseEntry, like the chained
    /// double types.
    /// </summary>
    private Dictionary<string, double>? DoubleTable(string type) => type switch
    {
        "double.opacity" => opacities,
        "double.character.spacing" => characterSpacings,
        "double.line.height" => lineHeights,
        "double.border.width" => borderWidths,
        _ => null,
    };

    /// <summary>
    /// Returns the value of the first key in keys that has one, so callers list keys from most to
    /// least specific. With keys ['button.primary','primary'], the second key's color comes back
    /// only if the first key is absent. An empty array gives null.
    /// </summary>
    internal Color? GetPrimaryColor(string[] keys)
    {
        foreach (string key in keys)
        {
            if (primaryColors.TryGetValue(key, out Color found))
            {
                return found;
            }
        }

        return null;
    }

    internal Color? GetSecondaryColor(string[] keys)
    {
        foreach (string key in keys)
        {
            if (secondaryColors.TryGetValue(key, out Color found))
            {
                return found;
            }
        }

        return null;
    }

    internal Color? GetTertiaryColor(string[] keys)
    {
        foreach (string key in keys)
        {
            if (tertiaryColors.TryGetValue(key, out Color found))
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// Finds entries of type 'color.text' only, never 'color.text.disabled'.
    /// </summary>
    internal Color? GetTextColor(string[] keys)
    {
        foreach (string key in keys)
        {
            if (textColors.TryGetValue(key, out Color found))
            {
                return found;
            }
        }

        return null;
    }

    internal Color? GetCardBackgroundColor(string[] keys)
    {
        foreach (string key in keys)
        {
            if (cardBackgroundColors.TryGetValue(key, out Color found))
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// Reads 'integer.size' entries. 'double.size' entries are kept separately and read by
    /// GetDoubleSize.
    /// </summary>
    internal int? GetSize(string[] keys)
    {
        foreach (string key in keys)
        {
            if (sizes.TryGetValue(key, out int found))
            {
                return found;
            }
        }

        return null;
    }

    internal FontAttributes? GetFontAttributes(string[] keys)
    {
        foreach (string key in keys)
        {
            if (fontAttributes.TryGetValue(key, out FontAttributes found))
            {
                return found;
            }
        }

        return null;
    }

    internal Thickness? GetMargin(string[] keys)
    {
        foreach (string key in keys)
        {
            if (margins.TryGetValue(key, out Thickness found))
            {
                return found;
            }
        }

        return null;
    }

    internal Thickness? GetPadding(string[] keys)
    {
        foreach (string key in keys)
        {
            if (paddings.TryGetValue(key, out Thickness found))
            {
                return found;
            }
        }

        return null;
    }

    internal TextDecorations? GetTextDecorations(string[] keys)
    {
        foreach (string key in keys)
        {
            if (textDecorations.TryGetValue(key, out TextDecorations found))
            {
                return found;
            }
        }

        return null;
    }

    internal double? GetFontSize(string[] keys)
    {
        foreach (string key in keys)
        {
            if (fontSizes.TryGetValue(key, out double found))
            {
                return found;
            }
        }

        return null;
    }

    internal double? GetDoubleSize(string[] keys)
    {
        foreach (string key in keys)
        {
            if (doubleSizes.TryGetValue(key, out double found))
            {
                return found;
            }
        }

        return null;
    }

    internal TextAlignment? GetHorizontalTextAlignment(string[] keys)
    {
        foreach (string key in keys)
        {
            if (horizontalTextAlignments.TryGetValue(key, out TextAlignment found))
            {
                return found;
            }
        }

        return null;
    }

    internal TextAlignment? GetVerticalTextAlignment(string[] keys)
    {
        foreach (string key in keys)
        {
            if (verticalTextAlignments.TryGetValue(key, out TextAlignment found))
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// Written as its own loop because Find requires a value type, while this result is a string
    /// reference.
    /// </summary>
    internal string? GetText(string[] keys)
    {
        foreach (string key in keys)
        {
            if (texts.TryGetValue(key, out string found))
            {
                return found;
            }
        }

        return null;
    }

    internal int? GetGridRow(string[] keys)
    {
        foreach (string key in keys)
        {
            if (gridRows.TryGetValue(key, out int found))
            {
                return found;
            }
        }

        return null;
    }

    internal int? GetGridColumn(string[] keys)
    {
        foreach (string key in keys)
        {
            if (gridColumns.TryGetValue(key, out int found))
            {
                return found;
            }
        }

        return null;
    }

    internal LineBreakMode? GetLineBreakMode(string[] keys)
    {
        foreach (string key in keys)
        {
            if (lineBreakModes.TryGetValue(key, out LineBreakMode found))
            {
                return found;
            }
        }

        return null;
    }

    internal double? GetInputWidth(string[] keys)
    {
        foreach (string key in keys)
        {
            if (inputWidths.TryGetValue(key, out double found))
            {
                return found;
            }
        }

        return null;
    }

    internal LayoutOptions? GetHorizontalOptions(string[] keys)
    {
        foreach (string key in keys)
        {
            if (horizontalLayoutOptions.TryGetValue(key, out LayoutOptions found))
            {
                return found;
            }
        }

        return null;
    }

    internal LayoutOptions? GetVerticalOptions(string[] keys)
    {
        foreach (string key in keys)
        {
            if (verticalLayoutOptions.TryGetValue(key, out LayoutOptions found))
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the stored integer exactly as parsed, since no sign or range check was applied when
    /// loading.
    /// </summary>
    internal int? GetMenuInputLength(string[] keys)
    {
        foreach (string key in keys)
        {
            if (menuInputLengths.TryGetValue(key, out int found))
            {
                return found;
            }
        }

        return null;
    }

    internal Color? GetLightAccentColor(string[] keys)
    {
        foreach (string key in keys)
        {
            if (lightAccentColors.TryGetValue(key, out Color found))
            {
                return found;
            }
        }

        return null;
    }

    internal Color? GetDarkAccentColor(string[] keys)
    {
        foreach (string key in keys)
        {
            if (darkAccentColors.TryGetValue(key, out Color found))
            {
                return found;
            }
        }

        return null;
    }

    internal double? GetServerViewLineHeight(string[] keys)
    {
        foreach (string key in keys)
        {
            if (serverViewLineHeights.TryGetValue(key, out double found))
            {
                return found;
            }
        }

        return null;
    }

    internal Color? GetReservedColorA(string[] keys)
    {
        foreach (string key in keys)
        {
            if (reservedColorsA.TryGetValue(key, out Color found))
            {
                return found;
            }
        }

        return null;
    }

    internal Color? GetReservedColorB(string[] keys)
    {
        foreach (string key in keys)
        {
            if (reservedColorsB.TryGetValue(key, out Color found))
            {
                return found;
            }
        }

        return null;
    }

    internal Color? GetReservedColorC(string[] keys)
    {
        foreach (string key in keys)
        {
            if (reservedColorsC.TryGetValue(key, out Color found))
            {
                return found;
            }
        }

        return null;
    }

    internal Color? GetPageBackgroundColor(string[] keys)
    {
        foreach (string key in keys)
        {
            if (pageBackgroundColors.TryGetValue(key, out Color found))
            {
                return found;
            }
        }

        return null;
    }

    internal Color? GetErrorColor(string[] keys)
    {
        foreach (string key in keys)
        {
            if (errorColors.TryGetValue(key, out Color found))
            {
                return found;
            }
        }

        return null;
    }

    internal Color? GetErrorAccentColor(string[] keys)
    {
        foreach (string key in keys)
        {
            if (errorAccentColors.TryGetValue(key, out Color found))
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// Header margins are single integers, not Thickness values like those from GetMargin.
    /// </summary>
    internal int? GetHeaderMargin(string[] keys)
    {
        foreach (string key in keys)
        {
            if (headerMargins.TryGetValue(key, out int found))
            {
                return found;
            }
        }

        return null;
    }

    internal int? GetSupportButtonMargin(string[] keys)
    {
        foreach (string key in keys)
        {
            if (supportButtonMargins.TryGetValue(key, out int found))
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// These methods delegate to Find and give the same first-match-wins result as the loops above.
    /// </summary>
    internal Color? GetBackgroundColor(string[] keys) => Find(backgroundColors, keys);
    internal Color? GetBorderColor(string[] keys) => Find(borderColors, keys);
    internal Color? GetDisabledTextColor(string[] keys) => Find(disabledTextColors, keys);
    internal Color? GetDisabledBackgroundColor(string[] keys) => Find(disabledBackgroundColors, keys);
    internal Color? GetDisabledBorderColor(string[] keys) => Find(disabledBorderColors, keys);
    internal Color? GetPlaceholderColor(string[] keys) => Find(placeholderColors, keys);
    internal Color? GetTitleColor(string[] keys) => Find(titleColors, keys);
    internal Color? GetBoxColor(string[] keys) => Find(boxColors, keys);
    internal Color? GetSwitchOnColor(string[] keys) => Find(switchOnColors, keys);
    internal Color? GetSwitchOffColor(string[] keys) => Find(switchOffColors, keys);
    internal int? GetMinWidth(string[] keys) => Find(minWidths, keys);
    internal int? GetMinHeight(string[] keys) => Find(minHeights, keys);
    internal int? GetCornerRadius(string[] keys) => Find(cornerRadii, keys);
    internal double? GetOpacity(string[] keys) => Find(opacities, keys);
    internal double? GetCharacterSpacing(string[] keys) => Find(characterSpacings, keys);
    internal double? GetLineHeight(string[] keys) => Find(lineHeights, keys);
    internal double? GetBorderWidth(string[] keys) => Find(borderWidths, keys);

    /// <summary>
    /// Like GetText, its result is a reference type, so it loops instead of calling Find. It
    /// returns the family name in the lowercase form it was stored in.
    /// </summary>
    internal string? GetFontFamily(string[] keys)
    {
        foreach (string key in keys)
        {
            if (fontFamilies.TryGetValue(key, out string found))
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// The struct constraint makes T? a Nullable&lt;T&gt;, so a missing key becomes null rather
    /// than default(T), such as 0 for int.
    /// </summary>
    private static T? Find<T>(Dictionary<string, T> table, string[] keys) where T : struct
    {
        foreach (string key in keys)
        {
            if (table.TryGetValue(key, out T found))
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// Used both to split fields and to trim the rebuilt '#' value. Only space and tab count as
    /// separators, so any other whitespace stays inside tokens.
    /// </summary>
    private static readonly char[] separators =
    {
        ' ',
        '\t'
    };

    /// <summary>
    /// The names of the themes built into the resource assembly; their settings files are read from there.
    /// </summary>
    internal static readonly string[] builtInThemeNames =
    {
        "TitaniumLunarLight",
        "LunarLight"
    };
}
