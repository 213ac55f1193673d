namespace crossplatform.define
{
    /// <summary>
    /// Fixed values of the repository rows (FileStore): the file name of the pending root's saved start-up
    /// configuration, and the password value of a repository that has none.
    /// </summary>
    internal static class P3Msgs
    {
        internal const string STARTUP_CONFIG_SAVE_FILENAME = "startup.cfg";
        internal const string USER_EFFECTIVE_PASSWORD_NONE = "";
    }
}
