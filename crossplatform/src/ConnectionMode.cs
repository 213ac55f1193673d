/// <summary>
/// Whether the program is connected (SyncStateTracker, StateChangedEventArgs); it starts Offline.
/// </summary>
internal enum ConnectionMode
{
    Offline,
    Online,
}
