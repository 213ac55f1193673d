/// <summary>
/// What ChunkRepairer asks of the pass that runs it (SyncWorker): the time the pass runs at, in Unix seconds, and
/// whether a path taken from the store may be opened below the repository root.
/// </summary>
internal interface ICommandRunner
{
    long GetTimeout();
    bool ValidateArgs(string[] path);
}
