/// <summary>
/// The app state saved between starts (LocalSettingsStore.SaveSettings / LoadSettings), not a log level: it picks the
/// first screen. Verbose = no account yet, Warning = e-mail waits for activation, Information = the device has no
/// name yet, Error = set up; Debug is not chosen by any screen.
/// </summary>
internal enum LogLevel2
{
    Verbose,
    Debug,
    Information,
    Warning,
    Error,
}
