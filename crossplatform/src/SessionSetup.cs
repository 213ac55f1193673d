/// <summary>
/// Takes a finished sign-in (the service's login result) into the program, on its own thread; the callers pick the
/// ViewMode per sign-in path. The device's guid is the credential the service knows this device by: it becomes the
/// device id, title and tokens the later calls send, and the e-mail the user id. Before the modules are built there are
/// no preferences yet: the sign-in builds the modules (the start does so for a guid that waits in LocalSettingsStore's note). The other names it went by:
/// SessionManager, SessionConfigurator, LoginExecutionResultProcessor.
/// </summary>
internal class SessionSetup
{
    internal void ConfigureSession(AuthorizeResponseByEmailOrCode session, ViewMode signInKind, bool resumed)
    {
        LocalSettingsStore.SetSessionIsActive();
        DbBackedSettings preferences = AppServices.AppServices.Preferences;
        if (preferences == null)
        {
            // A sign-in made in this session, before any start built the modules: build them now.
            AppServices.AppServices.BuildModules(syrinex.ui.helper.CrossplatformApp.AfterModuleBuild, session.guid);
            preferences = AppServices.AppServices.Preferences;
        }
        ApplyTo(preferences, session.guid, session.email);
    }

    internal static void ApplyTo(DbBackedSettings preferences, string guid, string email)
    {
        preferences.DeviceId = guid;
        preferences.Title = guid;
        preferences.AuthToken = guid;
        preferences.UnifiedToken = guid;
        preferences.SyrinexUserId = email;
    }
}
