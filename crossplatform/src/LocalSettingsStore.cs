using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using syrinex.platform;

/// <summary>
/// The local state the start reads before any database exists: the app state (LogLevel2), the theme, the account's guid
/// (note), the node config from the last sign-in, the pending activation credentials, the listen port, the profile guids
/// this device has held, the service's base URL ("serviceUrl") and the log mirror's address ("logAddress"). One JSON
/// file under PlatformSupport.LocalAppDataFolder.
/// </summary>
internal static class LocalSettingsStore
{
    internal const string FileName = "localsettings.json";
    private static readonly object Gate = new object();

    private static string FilePath => Path.Combine(PlatformSupport.LocalAppDataFolder, FileName);

    private static JObject Read()
    {
        string path = FilePath;
        return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
    }

    private static void Update(Action<JObject> change)
    {
        lock (Gate)
        {
            JObject state = Read();
            change(state);
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, state.ToString(Formatting.Indented));
        }
    }

    private static T Get<T>(string name, T fallback)
    {
        lock (Gate)
        {
            JToken token = Read()[name];
            return token == null || token.Type == JTokenType.Null ? fallback : token.ToObject<T>();
        }
    }

    internal static string GetServiceUrl() => Get<string>("serviceUrl", null);

    /// <summary>The IPv4 address the log mirror (LogSender) sends to, or null for no mirror.</summary>
    internal static string GetLogAddress() => Get<string>("logAddress", null);

    /// <summary>The app state, the theme key ("" when none) and the account's guid (null when none).</summary>
    internal static (LogLevel2, string, string) LoadSettings()
    {
        return (Get("state", LogLevel2.Verbose), Get("theme", ""), Get<string>("note", null));
    }

    internal static void SaveSettings(LogLevel2 state) => Update(s => s["state"] = state.ToString());

    internal static void setColor(string themeName) => Update(s => s["theme"] = themeName);

    /// <summary>Keeps the account's guid and adds it to the profiles this device has held.</summary>
    internal static void SaveNote(string guid)
    {
        Update(s =>
        {
            s["note"] = guid;
            var profiles = (s["profiles"] as JArray) ?? new JArray();
            if (guid != null && !profiles.Values<string>().Contains(guid)) profiles.Add(guid);
            s["profiles"] = profiles;
        });
    }

    internal static string[] ListProfiles() => Get("profiles", new string[0]);

    internal static void SaveConfig(int nodeId, string[] dnsNames, string connectorUrl, bool hasStartDate)
    {
        Update(s => s["config"] = JObject.FromObject(new { nodeId, dnsNames, connectorUrl, hasStartDate }));
    }

    internal static (int nodeId, string[] dnsNames, string connectorUrl, bool hasStartDate) LoadConfig()
    {
        JObject config = Get<JObject>("config", null);
        if (config == null) return (0, new string[0], null, false);
        return ((int)config["nodeId"], config["dnsNames"].ToObject<string[]>(), (string)config["connectorUrl"], (bool)config["hasStartDate"]);
    }

    /// <summary>The TCP port this device listens on for its peers; a free one is chosen and kept the first time.</summary>
    internal static int GetListenPort()
    {
        lock (Gate)
        {
            int port = Get("listenPort", 0);
            if (port != 0) return port;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Update(s => s["listenPort"] = port);
            return port;
        }
    }

    internal static void SetSessionIsActive() => Update(s => s["sessionActive"] = true);

    /// <summary>The e-mail and token of the account that waits for activation.</summary>
    internal static (string, string) LoadCredentials() => (Get<string>("email", null), Get<string>("token", null));

    internal static void SaveCredentials(string email, string token)
    {
        Update(s =>
        {
            s["email"] = email;
            s["token"] = token;
        });
    }

    /// <summary>Forgets the account: its guid, config, credentials and session. The app state, theme, port and profiles stay.</summary>
    internal static void ClearSavedState()
    {
        Update(s =>
        {
            foreach (string name in new[] { "note", "config", "email", "token", "sessionActive" }) s.Remove(name);
        });
    }
}
