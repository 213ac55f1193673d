/// <summary>
/// The login-method page's texts. Texts not in the tree: each is its placeholder key (its own name), as the hidden-string stand-in gives keys.
/// </summary>
internal static class UiResource
{
    internal const string DefaultErrorText = nameof(DefaultErrorText);
    internal const string DeleteText = nameof(DeleteText);
    internal const string DownloadErrorText = nameof(DownloadErrorText);
    internal const string FillAllFieldsText = nameof(FillAllFieldsText);
    internal const string HelpErrorText = nameof(HelpErrorText);
    internal const string InvalidEmailText = nameof(InvalidEmailText);
    internal const string LoginMethod1Text = nameof(LoginMethod1Text);
    internal const string LoginMethod3Text = nameof(LoginMethod3Text);
    internal const string LoginMethod4Text = nameof(LoginMethod4Text);
    internal const string LoginMethod5Text = nameof(LoginMethod5Text);
    internal const string PasswordsDifferText = nameof(PasswordsDifferText);
    internal const string ResumeErrorText = nameof(ResumeErrorText);
    internal const string SettingsErrorText = nameof(SettingsErrorText);
}
