/// <summary>
/// The device-profile notices the settings page words (SettingsPage.LocalizeKey). Their values are not in the tree:
/// each is its placeholder key (its own name), as the hidden-string stand-in gives keys.
/// </summary>
internal static class DeviceProfileInfo
{
    internal const string backupOpNextVersion = nameof(backupOpNextVersion);
    internal const string backupOp = nameof(backupOp);
    internal const string neoAppMostNewVersion = nameof(neoAppMostNewVersion);
    internal const string appMostNewVersion = nameof(appMostNewVersion);
    internal const string safeServerDownload = nameof(safeServerDownload);
    internal const string serverUrlDBG = nameof(serverUrlDBG);
}
