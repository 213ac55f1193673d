namespace syrinex.backend
{
    /// <summary>
    /// The account service's constants: the software version sent with each request, the message header's name, the
    /// answer for an activation mail sent, and the account messages. Texts not in the tree: each is its placeholder key
    /// (its own name), as the hidden-string stand-in gives keys.
    /// </summary>
    internal static class Consts
    {
        internal const string Version = "319.3.0-beta2";
        internal const string InternalMessageHeader = ServiceConstants.MessageHeaderName;
        internal const string CheckActivationTrue = "OK";
        internal const string ActivateEmailPageEmailResend = nameof(ActivateEmailPageEmailResend);
        internal const string CheckActivationAlreadyActiveState = nameof(CheckActivationAlreadyActiveState);
        internal const string CheckActivationEmailNotRegisterState = nameof(CheckActivationEmailNotRegisterState);
        internal const string CheckActivationInternalErrorState = nameof(CheckActivationInternalErrorState);
        internal const string EmailActivationContentError = nameof(EmailActivationContentError);
        internal const string EmailActivationFailed = nameof(EmailActivationFailed);
        internal const string EmailActivationHeaderError = nameof(EmailActivationHeaderError);
        internal const string EmailActivationInternalError = nameof(EmailActivationInternalError);
        internal const string EmailResendAlreadyConfirmedState = nameof(EmailResendAlreadyConfirmedState);
        internal const string EmailResendEmailNotFoundState = nameof(EmailResendEmailNotFoundState);
        internal const string EmailResendInternalErrorState = nameof(EmailResendInternalErrorState);
        internal const string ErrorNoUserFound = nameof(ErrorNoUserFound);
        internal const string NotificationsPageDNSCancel = nameof(NotificationsPageDNSCancel);
        internal const string NotificationsPageDNSWaiting2H = nameof(NotificationsPageDNSWaiting2H);
        internal const string NotificationsPageEmailTokenNotValid = nameof(NotificationsPageEmailTokenNotValid);
        internal const string NotificationsPageError = nameof(NotificationsPageError);
        internal const string NotificationsPageRecoverSecretMasterKeyFailed = nameof(NotificationsPageRecoverSecretMasterKeyFailed);
        internal const string NotificationsPageRipCtrlBlocked = nameof(NotificationsPageRipCtrlBlocked);
    }
}
