namespace syrinex.net.dto
{
    /// <summary>
    /// The activation page's constants: the name of its worker thread and the account service's answers. EMAIL_SENT is the
    /// answer of AccountService.CheckAccountStatus for a mail sent; FAILED_RESULT is a placeholder key.
    /// </summary>
    internal static class Constant
    {
        internal const string ACTIVATE_ACCOUNT = nameof(ACTIVATE_ACCOUNT);
        internal const string EMAIL_SENT = syrinex.backend.Consts.CheckActivationTrue;
        internal const string FAILED_RESULT = nameof(FAILED_RESULT);
    }
}
