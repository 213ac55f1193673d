/// <summary>
/// The program's fixed values: the password hash's salt and cost (AccountService.HashPassword: Argon2id parallelism,
/// iterations, memory in KiB), the bar animation's length, the product name, and the two addresses under the service's
/// base URL (WebHelpers.ServiceUrl): the web sign-in's return URL and the icon store (a plain prefix for file names).
/// </summary>
internal static class AppConstants2
{
    internal const string PasswordSalt = "syrinex-account-v1";
    internal const int PasswordHashParallelism = 2;
    internal const int PasswordHashIterations = 3;
    internal const int PasswordHashMemoryKiB = 16384;
    internal const int BarAnimationLength = 800;
    internal const string ProductName = "syrinex";

    internal static string SignInReturnUrl => WebHelpers.ServiceUrl + "signin/return";
    internal static string IconStoreUrl => WebHelpers.ServiceUrl + "icons/";
}
