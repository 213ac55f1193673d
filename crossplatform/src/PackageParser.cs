/// <summary>
/// The range of account-service API versions this program speaks (sent as currentApiVersion and minimumApiVersion), and
/// the check of another device's range against it.
/// </summary>
internal static class PackageParser
{
    internal const int MaxItemCount = 3;
    internal const int DefaultItemCount = 1;

    /// <summary>
    /// The newest version both ranges hold, or -1 when the ranges [minimum, current] and [otherMinimum, otherCurrent] don't meet.
    /// </summary>
    internal static int ClampRange(int minimum, int current, int otherMinimum, int otherCurrent)
    {
        int newest = System.Math.Min(current, otherCurrent);
        return newest >= System.Math.Max(minimum, otherMinimum) ? newest : -1;
    }
}
