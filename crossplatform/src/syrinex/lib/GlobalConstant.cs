namespace syrinex.lib
{
    /// <summary>
    /// The text typed to confirm an account deletion. Texts not in the tree: each is its placeholder key (its own name), as the hidden-string stand-in gives keys.
    /// </summary>
    internal static class GlobalConstant
    {
        internal const string CONFIRM_DELETION = nameof(CONFIRM_DELETION);
    }
}
