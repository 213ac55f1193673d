namespace syrinex.settings
{
    /// <summary>
    /// The device page's messages. Texts not in the tree: each is its placeholder key (its own name), as the hidden-string
    /// stand-in gives keys.
    /// </summary>
    internal static class Strings
    {
        internal const string MANDATORY_FIELD_EMPTY = nameof(MANDATORY_FIELD_EMPTY);
        internal const string TRY_AGAIN_LATER = nameof(TRY_AGAIN_LATER);
    }
}
