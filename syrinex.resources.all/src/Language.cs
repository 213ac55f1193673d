namespace syrinex.resources.all
{
    /// <summary>
    /// The program's localized strings (SettingsPage.xaml, IntroPage, PermissionSwitchHandler). Their texts are not
    /// in the tree: each returns its own name as a placeholder key.
    /// </summary>
    public static class Language
    {
        public static string Settings_showNotificationMessage => nameof(Settings_showNotificationMessage);
        public static string Settings_showNotificationArdOnlyException => nameof(Settings_showNotificationArdOnlyException);
        public static string syrinexAskWhyLogin => nameof(syrinexAskWhyLogin);
        public static string syrinexAnswWhyLogin => nameof(syrinexAnswWhyLogin);
        public static string repo_permissionReq => nameof(repo_permissionReq);
        public static string repo_permissionReqReasonFS => nameof(repo_permissionReqReasonFS);
        public static string repo_permissionReqOkBtn => nameof(repo_permissionReqOkBtn);
        public static string repo_permPermanentFS => nameof(repo_permPermanentFS);
        public static string dlgCancel => nameof(dlgCancel);
        public static string err => nameof(err);
    }
}
