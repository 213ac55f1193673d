/// <summary>
/// Takes a finished sign-in (the service's login result) into the program, on its own thread; the callers pick the
/// ViewMode per sign-in path. The device's guid is the credential the service knows this device by: it becomes the
/// device id, title and tokens the later calls send, and the e-mail the user id. Before the modules are built there are
/// no preferences yet: the guid waits in LocalSettingsStore (the note) for the start. The other names it went by:
/// SessionManager, SessionConfigurator, LoginExecutionResultProcessor.
/// </summary>
internal class SessionSetup
{
    internal void ConfigureSession(AuthorizeResponseByEmailOrCode session, ViewMode signInKind, bool resumed)
    {
        LocalSettingsStore.SetSessionIsActive();
        DbBackedSettings preferences = AppServices.AppServices.Preferences;
        if (preferences == null) return;
        preferences.DeviceId = session.guid;
        preferences.Title = session.guid;
        preferences.AuthToken = session.guid;
        preferences.UnifiedToken = session.guid;
        preferences.SyrinexUserId = session.email;
    }
}
