/// <summary>
/// The program's fixed values: the password hash's salt and cost (AccountService.HashPassword: Argon2id parallelism,
/// iterations, memory in KiB), the bar animation's length, the product name, and the two addresses under the service's
/// base URL (WebHelpers.ServiceUrl): the web sign-in's return URL and the icon store (a plain prefix for file names).
/// </summary>
internal static class AppConstants2
{
    internal const string LogFileName = "syrinex-account-v1";
    internal const int ArgonThreads = 2;
    internal const int MaximumThreads = 3;
    internal const int ChunkSizeBytes = 16384;
    internal const int PollIntervalMs = 800;
    internal const string ProductName = "syrinex";

    internal static string AccountKey => WebHelpers.ServiceUrl + "signin/return";
    internal static string StorageKey => WebHelpers.ServiceUrl + "icons/";
}
