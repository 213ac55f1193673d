/// <summary>
/// A job the sync engine holds and signals once (DirectoryScanJob starts its folder's watcher when signalled).
/// </summary>
internal interface IShutdownHandler
{
    void Shutdown();
}
