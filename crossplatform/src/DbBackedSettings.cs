using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

/// <summary>
/// The app's typed settings (AppServices.Preferences), each a row of the key-value table of the file index
/// (KeyValueStore2), read and written in its own transaction. An absent number reads as 0 (or null where the type
/// allows it), an absent flag as false, an absent text as null.
/// </summary>
internal class DbBackedSettings
{
    private readonly VfsStorage storage;
    private List<string> lastSyncList;

    /// <summary>Raised when a number setting the network side listens to changes (P2pIdBlockViewerServerPort).</summary>
    internal event EventHandler NumberChanged;

    internal DbBackedSettings(VfsStorage storage)
    {
        this.storage = storage;
    }

    internal int Version { get => GetInt("version") ?? 0; set => SetInt("version", value); }
    internal string Title { get => Get("title"); set => Set("title", value); }
    internal string Owner { get => Get("owner"); set => Set("owner", value); }
    internal string Path { get => Get("profile_image"); set => Set("profile_image", value); }
    internal string DeviceId { get => Get("device_id"); set => Set("device_id", value); }
    internal string SyrinexUserId { get => Get("user_id"); set => Set("user_id", value); }
    internal string AuthToken { get => Get("auth_token"); set => Set("auth_token", value); }
    internal string UnifiedToken { get => Get("unified_token"); set => Set("unified_token", value); }
    internal string ResetToken { get => Get("reset_token"); set => Set("reset_token", value); }
    internal string ContactEmail { get => Get("contact_email"); set => Set("contact_email", value); }
    internal string Summary { get => Get("pending_email"); set => Set("pending_email", value); }
    internal string NewRepoName { get => Get("new_repo_name"); set => Set("new_repo_name", value); }
    internal int RootIdLength { get => GetInt("root_id_length") ?? 0; set => SetInt("root_id_length", value); }
    /// <summary>The scan interval; null is none.</summary>
    internal int? Rank { get => GetInt("scan_interval"); set => SetInt("scan_interval", value); }
    internal bool Flag { get => GetBool("subscription_hidden"); set => SetBool("subscription_hidden", value); }
    internal bool IsLocked { get => GetBool("notify_visits"); set => SetBool("notify_visits", value); }
    internal bool IsVisible { get => GetBool("notify_errors"); set => SetBool("notify_errors", value); }
    internal bool SingleTapOpensFolders { get => GetBool("single_tap_opens"); set => SetBool("single_tap_opens", value); }
    internal bool AllowsConfirmExit { get => GetBool("confirm_exit"); set => SetBool("confirm_exit", value); }
    internal bool ConserveMobileData { get => GetBool("conserve_mobile_data"); set => SetBool("conserve_mobile_data", value); }
    internal long StatusMessageDue { get => GetLong("status_message_due") ?? 0; set => SetLong("status_message_due", value); }
    /// <summary>The first start, the beginning of the trial; never stored reads as 1970.</summary>
    internal DateTime Stamp { get => UnixTime.FromUnixSeconds(GetLong("first_start") ?? 0); set => SetLong("first_start", UnixTime.ToUnixSeconds(value)); }

    internal int? P2pIdBlockViewerServerPort
    {
        get => GetInt("listen_port");
        set
        {
            SetInt("listen_port", value);
            NumberChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>The stored subscription record.</summary>
    internal void ReadRecord(out long tick, out string expireAt, out string signature, out string hash)
    {
        tick = GetLong("record_tick") ?? 0;
        expireAt = Get("record_expire_at");
        signature = Get("record_signature");
        hash = Get("record_hash");
    }

    /// <summary>The subscription the user entered last.</summary>
    internal void LoadSubscription(out DateTime date, out string name, out string code, out string extra)
    {
        date = UnixTime.FromUnixSeconds(GetLong("subscription_date") ?? 0);
        name = Get("subscription_name");
        code = Get("subscription_code");
        extra = Get("subscription_extra");
    }

    /// <summary>The last syncs, loaded on first use; saveLastSyncDBAsync stores the list as it then is.</summary>
    internal List<string> lastSyncs
    {
        get
        {
            if (lastSyncList == null)
            {
                string stored = Get("last_syncs");
                lastSyncList = string.IsNullOrEmpty(stored) ? new List<string>() : new List<string>(stored.Split('\n'));
            }
            return lastSyncList;
        }
    }

    internal Task saveLastSyncDBAsync()
    {
        string text = string.Join("\n", lastSyncs);
        return Task.Run(() => Set("last_syncs", text));
    }

    /// <summary>Stores now what is kept in memory until saved (the last syncs); every other setting is stored when set.</summary>
    internal void Save() => saveLastSyncDBAsync().Wait();

    private string Get(string key)
    {
        SchemaMigrator migrator = storage.GetTransactionRunner();
        string value = null;
        migrator.RunInTransaction((conn, txn) => value = migrator.Sessions.GetValue(conn, txn, key));
        return value;
    }

    /// <summary>A null value removes the setting.</summary>
    private void Set(string key, string value)
    {
        SchemaMigrator migrator = storage.GetTransactionRunner();
        migrator.RunInTransaction((conn, txn) =>
        {
            if (value == null)
                migrator.Sessions.DeleteValue(conn, txn, key);
            else
                migrator.Sessions.SaveValue(conn, txn, key, value);
        });
    }

    private long? GetLong(string key)
    {
        return long.TryParse(Get(key), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long value) ? value : (long?)null;
    }

    private int? GetInt(string key) => (int?)GetLong(key);
    private bool GetBool(string key) => GetLong(key) == 1;
    private void SetLong(string key, long? value) => Set(key, value?.ToString(CultureInfo.InvariantCulture));
    private void SetInt(string key, int? value) => SetLong(key, value);
    private void SetBool(string key, bool value) => SetLong(key, value ? 1 : 0);
}
