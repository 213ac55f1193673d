/// <summary>Where a subscription stands (LicenseRefresher.GetTrialPhase): running, or over.</summary>
internal enum DownloadPhase
{
    InProgress,
    Completed,
}
