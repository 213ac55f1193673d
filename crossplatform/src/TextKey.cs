/// <summary>
/// The error page's texts and the name of the logs folder. Texts not in the tree: each is its placeholder key (its own
/// name), as the hidden-string stand-in gives keys. app_logs is the folder the logger and LogArchiver write to.
/// </summary>
internal static class TextKey
{
    internal const string app_logs = "logs";
    internal const string common_error = nameof(common_error);
    internal const string error_UnexpectedException = nameof(error_UnexpectedException);
    internal const string errors_AppCrashed = nameof(errors_AppCrashed);
}
