// Stand-in for the WPF head's platform implementation (IPlatformSupportMethods), for the headless host: folders
// under one data directory, and plain stand-ins for the clipboard, file dialog, browser tab and audio device that
// record what the program asks of them. The folder monitor is a real FileSystemWatcher; the database is the WPF
// head's own SQLite implementation.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using NGraphics;
using syrinex.orm.dbinterface;
using syrinex.platform;

namespace Syrinex.Host
{
    public sealed class HostPlatform : IPlatformSupportMethods
    {
        private readonly string dataDirectory;
        private readonly List<FileSystemWatcher> watchers = new List<FileSystemWatcher>();
        private readonly DBInterface database = new SQLiteDBInterface();

        /// <summary>What the user picks in the file or folder dialogs, in order; an empty queue is a cancelled dialog.</summary>
        public readonly ConcurrentQueue<string> DialogAnswers = new ConcurrentQueue<string>();
        public readonly ConcurrentQueue<string> OpenedFolders = new ConcurrentQueue<string>();
        public readonly ConcurrentQueue<string> OpenedUrls = new ConcurrentQueue<string>();
        public readonly HostAudioController Audio = new HostAudioController();
        public string ClipboardText { get; private set; }
        public string DebugInfo { get; private set; }

        public HostPlatform(string dataDirectory)
        {
            this.dataDirectory = Path.GetFullPath(dataDirectory);
            Directory.CreateDirectory(GetLocalAppDataFolder());
            Directory.CreateDirectory(GetRepoParentFolder());
        }

        public PlatformKind GetPlatformKind() => PlatformKind.WPF;
        public DBInterface GetDBInterface() => database;
        public string GetLocalAppDataFolder() => Path.Combine(dataDirectory, "LocalAppData");
        public string GetRepoParentFolder() => Path.Combine(dataDirectory, "Repositories");
        public bool GetUsesRelativeRepoPaths() => false;
        public bool GetSupportsConserveMobileData() => false;
        public void SetupWebView(out string log) { log = null; }
        public string GetWlanSsidName() => null;
        public void OpenFolder(string folderPath) => OpenedFolders.Enqueue(folderPath);
        public Task<string> OpenFileDialogAsync() => Task.FromResult(DialogAnswers.TryDequeue(out var path) ? path : null);
        public void SetClipboardText(string text) => ClipboardText = text;
        public double GetMainDisplayDensity() => 1.0;

        public Task<(string errDescr, string path)> AddRepository(string defaultPath)
        {
            if (!DialogAnswers.TryDequeue(out var path)) return Task.FromResult<(string, string)>((null, null));
            // As PlatformSupport.AddRepositoryAsync reads it: the folder's descriptor, then its label (or an error).
            return Task.FromResult<(string, string)>(Directory.Exists(path) ? (path, path) : (null, "No such folder: " + path));
        }

        public PermissionStatus CheckPhotoPermissionQuick() => PermissionStatus.HAVE_PERMISSION;
        public void ObtainPhotoPermission(Action callback) => callback();
        public void OpenOsPermissions() { }
        public List<string> GetPhotoRepoDescriptors() => new List<string>();
        public List<string> GetMusicRepoDescriptors() => new List<string>();
        public void OpenBrowserCustomTab(string urlString) => OpenedUrls.Enqueue(urlString);
        public void CloseBrowserCustomTab() { }
        public IAudioController GetAudioController() => Audio;
        public IImageCanvas CreateImageCanvas(Size size, double scale = 1.0, bool transparency = true) => new BlankImageCanvas(size, scale);
        public bool CheckIfDirectoryExists(string path) => Directory.Exists(path);

        public bool StartMonitoringFolder(string folderPath, Action contentChangedAction)
        {
            if (!Directory.Exists(folderPath)) return false;
            var watcher = new FileSystemWatcher(folderPath) { IncludeSubdirectories = true };
            FileSystemEventHandler changed = (s, e) => contentChangedAction();
            watcher.Created += changed;
            watcher.Changed += changed;
            watcher.Deleted += changed;
            watcher.Renamed += (s, e) => contentChangedAction();
            watcher.EnableRaisingEvents = true;
            lock (watchers) watchers.Add(watcher);
            return true;
        }

        public bool CheckIfSceenIsMaximazed() => false;
        public void SetDebugInfo(string debugInfo) => DebugInfo = debugInfo;
    }

    /// <summary>The audio device: it takes the sound and reports whether it plays.</summary>
    public sealed class HostAudioController : IAudioController
    {
        public bool Playing { get; private set; }
        public int PlayedBytes { get; private set; }
        public bool RemoteControlEnabled { get; private set; }

        public void EnableRemoteControl(Action playAction, Action pauseAction) => RemoteControlEnabled = true;
        public void DisableRemoteControl() => RemoteControlEnabled = false;
        public void StartPlay(byte[] data) { PlayedBytes = data.Length; Playing = true; }
        public void StopPlay() => Playing = false;
    }
}
