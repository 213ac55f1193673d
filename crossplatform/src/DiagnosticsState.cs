/// <summary>
/// Switches and readings shared between parts: enabled (the web sign-in waits before it navigates), verbose (a preview
/// reloads even when nothing changed), lastSampleTicks (the counter the status page watches), sampleBuckets (saved widths
/// of the file grid's four columns, null for the platform defaults).
/// </summary>
internal static class DiagnosticsState
{
    internal static bool enabled;
    internal static bool verbose;
    internal static long lastSampleTicks;
    internal static double[] sampleBuckets;
}
