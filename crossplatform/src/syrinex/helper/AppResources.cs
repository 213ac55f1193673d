namespace syrinex.helper
{
    /// <summary>
    /// The shell's strings (MainShellLayout). Their texts are not in the tree: each returns its own name as a
    /// placeholder key, except the program name, which Ver holds.
    /// </summary>
    internal static class AppResources
    {
        internal static string StringAppName => syrinex.util.Ver.PROGRAM_NAME;
        internal static string StringControl => nameof(StringControl);
        internal static string StringDashboard => nameof(StringDashboard);
        internal static string StringDashboardDeveloperMode => nameof(StringDashboardDeveloperMode);
        internal static string StringDashboardReturn => nameof(StringDashboardReturn);
        internal static string StringDashboardShareMode => nameof(StringDashboardShareMode);
        internal static string StringToolTipAbout => nameof(StringToolTipAbout);
        internal static string StringToolTipStatus => nameof(StringToolTipStatus);
    }
}
