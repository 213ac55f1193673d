/// <summary>
/// The settings page's texts. Texts not in the tree: each is its placeholder key (its own name), as the hidden-string
/// stand-in gives keys.
/// </summary>
internal static class Str
{
    internal const string DEVICE_PROFILE_INFO2 = nameof(DEVICE_PROFILE_INFO2);
    internal const string DEVICE_PROFILE_INFO_ERROR = nameof(DEVICE_PROFILE_INFO_ERROR);
    internal const string apply = nameof(apply);
    internal const string edit = nameof(edit);
}
