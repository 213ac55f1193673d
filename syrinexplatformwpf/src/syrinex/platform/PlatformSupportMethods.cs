using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using NGraphics;
using syrinex.logger;
using syrinex.orm.dbinterface;

namespace syrinex.platform
{
    /// <summary>
    /// The desktop's answers to the shared code (PlatformSupport.Initialize): data under %LOCALAPPDATA%\SYRINEX, the
    /// synced folders under the user's documents, the SQLite database, and the WPF dialogs, clipboard and window.
    /// There is no photo library, wireless name, mobile data or permission to ask for on the desktop.
    /// </summary>
    public class PlatformSupportMethods : IPlatformSupportMethods
    {
        private readonly DBInterface database = new SQLiteDBInterface();
        private readonly IAudioController audioController = new AudioController();
        private readonly List<FileSystemWatcher> watchers = new List<FileSystemWatcher>();

        public PlatformSupportMethods()
        {
            Directory.CreateDirectory(GetLocalAppDataFolder());
            Directory.CreateDirectory(GetRepoParentFolder());
        }

        public PlatformKind GetPlatformKind() => PlatformKind.WPF;
        public DBInterface GetDBInterface() => database;
        public string GetLocalAppDataFolder() => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SYRINEX");
        public string GetRepoParentFolder() => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "SYRINEX");
        public bool GetUsesRelativeRepoPaths() => false;
        public bool GetSupportsConserveMobileData() => false;

        /// <summary>The WPF browser control needs no setting up.</summary>
        public void SetupWebView(out string log) { log = null; }

        public string GetWlanSsidName() => null;
        public void OpenFolder(string folderPath) => Process.Start(new ProcessStartInfo(folderPath) { UseShellExecute = true });

        public Task<string> OpenFileDialogAsync()
        {
            var dialog = new OpenFileDialog();
            return Task.FromResult(dialog.ShowDialog(Application.Current.MainWindow) == true ? dialog.FileName : null);
        }

        public void SetClipboardText(string text) => Clipboard.SetText(text);
        public double GetMainDisplayDensity() => VisualTreeHelper.GetDpi(Application.Current.MainWindow).DpiScaleX;

        /// <summary>
        /// The chosen folder is both the descriptor and the label (RepoSettings shows the second when both are set);
        /// a cancelled dialog gives neither.
        /// </summary>
        public Task<(string errDescr, string path)> AddRepository(string defaultPath)
        {
            var dialog = new OpenFolderDialog { InitialDirectory = defaultPath };
            if (dialog.ShowDialog(Application.Current.MainWindow) != true) return Task.FromResult<(string, string)>((null, null));
            return Task.FromResult<(string, string)>((dialog.FolderName, dialog.FolderName));
        }

        public PermissionStatus CheckPhotoPermissionQuick() => PermissionStatus.HAVE_PERMISSION;
        public void ObtainPhotoPermission(Action callback) => callback();
        public void OpenOsPermissions() { }
        public List<string> GetPhotoRepoDescriptors() => new List<string>();
        public List<string> GetMusicRepoDescriptors() => new List<string>();
        public void OpenBrowserCustomTab(string urlString) => Process.Start(new ProcessStartInfo(urlString) { UseShellExecute = true });

        /// <summary>The system browser is not ours to close.</summary>
        public void CloseBrowserCustomTab() { }

        public IAudioController GetAudioController() => audioController;

        /// <summary>NGraphics' Draw draws nothing here (stubs/NGraphics), so the canvas is its blank one.</summary>
        public IImageCanvas CreateImageCanvas(NGraphics.Size size, double scale = 1.0, bool transparency = true) => new BlankImageCanvas(size, scale);

        public bool CheckIfDirectoryExists(string path) => Directory.Exists(path);

        public bool StartMonitoringFolder(string folderPath, Action contentChangedAction)
        {
            if (!Directory.Exists(folderPath)) return false;
            var watcher = new FileSystemWatcher(folderPath) { IncludeSubdirectories = true };
            watcher.Created += (s, e) => contentChangedAction();
            watcher.Changed += (s, e) => contentChangedAction();
            watcher.Deleted += (s, e) => contentChangedAction();
            watcher.Renamed += (s, e) => contentChangedAction();
            watcher.EnableRaisingEvents = true;
            lock (watchers) watchers.Add(watcher);
            return true;
        }

        public bool CheckIfSceenIsMaximazed() => Application.Current.MainWindow?.WindowState == WindowState.Maximized;
        public void SetDebugInfo(string debugInfo) => Logger.debug(Logger.GetLogPrefix(), debugInfo);
    }
}
