/// <summary>
/// The activation page's texts, looked up by key. Texts not in the tree: each lookup gives its key, as the hidden-string
/// stand-in gives keys.
/// </summary>
internal static class Loc
{
    internal static readonly Table strings = new Table();

    internal sealed class Table
    {
        public string this[string key] => key;
    }
}
