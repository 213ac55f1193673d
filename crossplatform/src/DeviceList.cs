using System;

/// <summary>
/// The account's devices as the device pages change them (AppServices.DeviceList): enabling or disabling a device
/// stores its flag in the device profiles of the file index and tells the listeners (DevicesChanged).
/// </summary>
internal class DeviceList
{
    private readonly VfsStorage storage;

    internal event EventHandler DevicesChanged;

    internal DeviceList(VfsStorage storage)
    {
        this.storage = storage;
    }

    /// <summary>Enables (pairs) or disables the device whose profile Title is given.</summary>
    internal void SetDeviceEnabled(bool enabled, string title)
    {
        SchemaMigrator migrator = storage.GetTransactionRunner();
        migrator.RunInTransaction((conn, txn) => migrator.Labels.SetPublished(conn, txn, title, enabled));
        DevicesChanged?.Invoke(this, EventArgs.Empty);
    }
}
