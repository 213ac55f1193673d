/// <summary>
/// The three tab buttons of ModeSelectorLayout, by the images each state shows.
/// </summary>
internal enum ConnectionState
{
    Disconnected,
    Connecting,
    Connected,
}
