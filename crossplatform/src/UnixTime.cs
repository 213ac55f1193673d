using System;

/// <summary>
/// Seconds since 1970-01-01 UTC, the time unit of the databases and the service.
/// </summary>
internal static class UnixTime
{
    internal const long SecondsPerDay = 24 * 60 * 60;

    private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    internal static long Now()
    {
        return ToUnixSeconds(DateTime.UtcNow);
    }

    /// <summary>The argument is a UTC time.</summary>
    internal static long ToUnixSeconds(DateTime utc)
    {
        return ToUnixSeconds(utc.Ticks);
    }

    /// <summary>The argument is UTC ticks (DateTime.Ticks).</summary>
    internal static long ToUnixSeconds(long ticks)
    {
        return (ticks - Epoch.Ticks) / TimeSpan.TicksPerSecond;
    }

    internal static DateTime FromUnixSeconds(long seconds)
    {
        return Epoch.AddSeconds(seconds);
    }

    internal static DateTime FromUnixSecondsLocal(long seconds)
    {
        return FromUnixSeconds(seconds).ToLocalTime();
    }
}
