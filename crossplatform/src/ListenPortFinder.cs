using System;

/// <summary>Announces a change of the port this device listens on for its peers (LocalSettingsStore.GetListenPort).</summary>
internal class ListenPortFinder
{
    internal event EventHandler PortChanged;
}
