/// <summary>
/// The words a theme file uses for text styles (ValueParsers): font attributes and decorations are found anywhere in
/// the value, alignments and overflow modes must match exactly.
/// </summary>
internal static class TextFormat
{
    internal const string BOLD = "bold";
    internal const string ITALIC = "italic";
    internal const string UNDERLINE = "underline";
    internal const string STRIKETHROUGH = "strikethrough";
    internal const string TA_START = "start";
    internal const string TA_CENTER = "center";
    internal const string TA_END = "end";
    internal const string HEAD = "head";
    internal const string MIDDLE = "middle";
    internal const string TAIL = "tail";
    internal const string CHARWRAP = "charwrap";
    internal const string NOWRAP = "nowrap";
    internal const string WORDWRAP = "wordwrap";
}

/// <summary>
/// The words a theme file uses for layout options (ValueParsers.ParseLayoutOptions).
/// </summary>
internal static class LayoutExpression
{
    internal const string START = "start";
    internal const string CENTER = "center";
    internal const string END = "end";
    internal const string FILL = "fill";
    internal const string STARTANDEXPAND = "startandexpand";
    internal const string CENTERANDEXPAND = "centerandexpand";
    internal const string ENDANDEXPAND = "endandexpand";
    internal const string FILLANDEXPAND = "fillandexpand";
}
