/// <summary>
/// Starts a DirectoryWatcher over the root directory when Shutdown is called, passing on the
/// repository id and store; if the directory no longer exists, Shutdown does nothing and no watcher
/// is created.
/// </summary>
internal class DirectoryScanJob : IShutdownHandler
{
    private long repoId;

    private System.IO.DirectoryInfo rootDirectory;

    private DirectoryWatcher directoryWatcher;

    private IVfsStore store;

    public DirectoryScanJob(long id, System.IO.DirectoryInfo directory,
        IVfsStore vfsStore)
    {
        this.repoId = id;
        this.rootDirectory = directory;
        this.store = vfsStore;
    }

    public void Shutdown()
    {
        if (!this.rootDirectory.Exists)
        {
            return;
        }

        this.directoryWatcher = new DirectoryWatcher(this.repoId, this.rootDirectory,
            this.store);
        this.directoryWatcher.Start();
    }
}
