/// <summary>
/// One transfer-state text for the file list, handed to the UI thread: Invoke2 shows Path as the sync progress of
/// the row whose path id is Index.
/// </summary>
internal class ProgressTextState
{
    public long Index;
    public string Path;
    public ObservableFileExplorerCollection Handler;

    public void Invoke2()
    {
        Handler.UpdateSyncProgress(Index, Path);
    }
}
