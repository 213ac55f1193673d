using System;
using System.Collections.Generic;

/// <summary>
/// The devices this one is connected to at the moment, by profile Title (AppServices.DeviceSync). The sync engine
/// reports each connection and its end through SetConnected; the device page lists the names and listens for changes.
/// </summary>
internal class DeviceSync
{
    private readonly object syncRoot = new object();
    private readonly HashSet<string> sessions = new HashSet<string>(StringComparer.Ordinal);

    private event EventHandler PeerConnectionsChanged;

    internal void AddPeerConnectionsChangedHandler(EventHandler handler)
    {
        PeerConnectionsChanged += handler;
    }

    internal void RemovePeerConnectionsChangedHandler(EventHandler handler)
    {
        PeerConnectionsChanged -= handler;
    }

    internal List<string> GetSessionNames()
    {
        lock (syncRoot)
        {
            return new List<string>(sessions);
        }
    }

    internal void SetConnected(string title, bool connected)
    {
        bool changed;
        lock (syncRoot)
        {
            changed = connected ? sessions.Add(title) : sessions.Remove(title);
        }
        if (changed)
        {
            PeerConnectionsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
