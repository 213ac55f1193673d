namespace syrinex.ui.style
{
    /// <summary>
    /// The repository settings page's texts. Texts not in the tree: each is its placeholder key (its own name), as the
    /// hidden-string stand-in gives keys.
    /// </summary>
    internal static class resources
    {
        internal const string blank_name_error = nameof(blank_name_error);
        internal const string new_folder_folder_conflict_error = nameof(new_folder_folder_conflict_error);
        internal const string please_provide_username = nameof(please_provide_username);
        internal const string enabled = nameof(enabled);
        internal const string disabled = nameof(disabled);
    }
}
