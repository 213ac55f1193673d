/// <summary>
/// Texts and image names the shell menu and the settings page ask for. loc returns the text it is given (the tree
/// holds no translations); edit and the menu image names return their own names as placeholder keys, and the
/// resource assembly holds a blank image under each of those names.
/// </summary>
internal static class Assets
{
    internal static string loc(string text) => text;
    internal static string edit() => nameof(edit);

    internal static class Svgs
    {
        internal const string Transfer = nameof(Transfer);
        internal const string Settings = nameof(Settings);
        internal const string Show_code = nameof(Show_code);
    }
}
