namespace syrinex.ui.Common.UIHelper
{
    /// <summary>
    /// The settings page's texts. Texts not in the tree: each is its placeholder key (its own name), as the hidden-string stand-in gives keys.
    /// </summary>
    internal static class S
    {
        internal const string DIGIPASS = nameof(DIGIPASS);
        internal const string EMAIL_VERIFICATION_CODE = nameof(EMAIL_VERIFICATION_CODE);
        internal const string ID_FALSE_LOGOUT = nameof(ID_FALSE_LOGOUT);
        internal const string INVALID_E_MAIL = nameof(INVALID_E_MAIL);
        internal const string MOBILE_NO = nameof(MOBILE_NO);
        internal const string RECOVERY_KEY = nameof(RECOVERY_KEY);
    }
}
