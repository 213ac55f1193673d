namespace syrinex.ui
{
    /// <summary>
    /// ClassIds of the views the file page builds in code (the repository selector), the keys their theme styles go by.
    /// </summary>
    internal static class ClassIds
    {
        internal const string SelectRepoLabel = "lbSelectRepo";
        internal const string RepoButton = "btnRepo";
        internal const string NoRepoLabel = "lbNoRepo";
    }
}
