namespace syrinex.util.slim
{
    /// <summary>
    /// The account messages of the e-mail sign-in. Texts not in the tree: each is its placeholder key (its own name), as the hidden-string stand-in gives keys.
    /// </summary>
    internal static class AppLang
    {
        internal const string GenericActivationActivateEmailPage = nameof(GenericActivationActivateEmailPage);
        internal const string GenericActivationClickActivateEmail = nameof(GenericActivationClickActivateEmail);
        internal const string GenericActivationClickActivateEmail2 = nameof(GenericActivationClickActivateEmail2);
        internal const string GenericActivationEmailOTPTokenInvalid = nameof(GenericActivationEmailOTPTokenInvalid);
        internal const string GenericActivationGeneric3 = nameof(GenericActivationGeneric3);
        internal const string GenericActivationInternalError1 = nameof(GenericActivationInternalError1);
        internal const string GenericActivationNotAuthorized = nameof(GenericActivationNotAuthorized);
        internal const string GenericActivationRequiredEmailActivation = nameof(GenericActivationRequiredEmailActivation);
        internal const string GenericActivationStateServerInternalError = nameof(GenericActivationStateServerInternalError);
        internal const string GenericActivationStatePasswordRecoveryFound = nameof(GenericActivationStatePasswordRecoveryFound);
        internal const string GenericActivationStatusEmailPasswordRecoverAlreadyGoing = nameof(GenericActivationStatusEmailPasswordRecoverAlreadyGoing);
        internal const string GenericActivationStatusEmailPasswordRecoverWait24h = nameof(GenericActivationStatusEmailPasswordRecoverWait24h);
        internal const string NotificationsPageAccountBlocked = nameof(NotificationsPageAccountBlocked);
        internal const string NotificationsPageDNSCancel = nameof(NotificationsPageDNSCancel);
        internal const string NotificationsPageError = nameof(NotificationsPageError);
        internal const string NotificationsPageHWIdMaxed = nameof(NotificationsPageHWIdMaxed);
        internal const string NotificationsPageInternalServerError = nameof(NotificationsPageInternalServerError);
        internal const string NotificationsPageLicenseSuspended = nameof(NotificationsPageLicenseSuspended);
        internal const string NotificationsPageRipCtrlBlocked = nameof(NotificationsPageRipCtrlBlocked);
    }
}
