/// <summary>
/// Takes a finished sign-in (the service's login result) into the program, on its own thread; the callers pick the
/// ViewMode per sign-in path. The other names it went by: SessionManager, SessionConfigurator,
/// LoginExecutionResultProcessor.
/// </summary>
internal class SessionSetup
{
    internal void ConfigureSession(AuthorizeResponseByEmailOrCode session, ViewMode signInKind, bool resumed)
    {
        LocalSettingsStore.SetSessionIsActive();
    }
}
