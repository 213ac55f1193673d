namespace syrinex.helper
{
    /// <summary>
    /// More of the shell's strings (MainShellLayout); their texts are not in the tree, so each returns its own
    /// name as a placeholder key.
    /// </summary>
    internal static class Resource
    {
        internal static string Loading => nameof(Loading);
        internal static string FileTransfer => nameof(FileTransfer);
        internal static string VersionBlank => nameof(VersionBlank);
    }
}
