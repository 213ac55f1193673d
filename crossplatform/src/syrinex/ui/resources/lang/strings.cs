namespace syrinex.ui.resources.lang
{
    /// <summary>
    /// The file page's localized strings (the repository selector). Their texts are not in the tree: each returns its
    /// own name as a placeholder key.
    /// </summary>
    internal static class strings
    {
        internal static string SELECT_SECTION_LABEL_TEXT_ => nameof(SELECT_SECTION_LABEL_TEXT_);
        internal static string SELECT_SECTION_NO_REMOTE => nameof(SELECT_SECTION_NO_REMOTE);
    }
}
