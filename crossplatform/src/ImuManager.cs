/// <summary>
/// The account page's title. Texts not in the tree: each is its placeholder key (its own name), as the hidden-string
/// stand-in gives keys.
/// </summary>
internal static class ImuManager
{
    internal const string auth_scr_name = nameof(auth_scr_name);
}
