namespace syrinex.service
{
    /// <summary>The names of the device page's worker threads.</summary>
    internal static class AppConstants
    {
        internal const string THREAD_AUTHENTICATE = "Authenticate";
    }
}
