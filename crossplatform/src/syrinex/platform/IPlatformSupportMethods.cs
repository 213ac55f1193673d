/*
 * Gathers the services that differ between platforms behind one interface that shared code calls:
 * database access, folders, clipboard, display density, photo permissions, browser tabs, audio
 * playback, image canvases and folder monitoring. Most members return plain values. Permission,
 * repository and dialog calls report back through callbacks, tasks or tuples.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NGraphics;

namespace syrinex.platform
{
    /// <summary>
    /// UNINITIALIZED is 0, so an unset PlatformKind field reads as UNINITIALIZED.
    /// </summary>
    public enum PlatformKind
    {
        UNINITIALIZED,
        MAC,
        UWP,
        WPF,
        ANDROID,
        IOS,
    }

    /// <summary>
    /// Starts at 1, so CAN_ASK_IN_APP is 2, CAN_ENABLE_IN_SETTINGS is 3, and a default value of 0
    /// matches no member.
    /// </summary>
    public enum PermissionStatus
    {
        HAVE_PERMISSION = 1,
        CAN_ASK_IN_APP,
        CAN_ENABLE_IN_SETTINGS,
    }

    public interface IPlatformSupportMethods
    {
        PlatformKind GetPlatformKind();

        syrinex.orm.dbinterface.DBInterface GetDBInterface();
        String GetLocalAppDataFolder();
        String GetRepoParentFolder();
        Boolean GetUsesRelativeRepoPaths();
        Boolean GetSupportsConserveMobileData();
        void SetupWebView(out String log);
        String GetWlanSsidName();
        void OpenFolder(String folderPath);
        Task<String> OpenFileDialogAsync();
        void SetClipboardText(String text);

        double GetMainDisplayDensity();
        /// <summary>
        /// The result pairs an error description with a path, so callers must check both parts.
        /// </summary>
        Task<(string errDescr, string path)> AddRepository(string defaultPath);

        PermissionStatus CheckPhotoPermissionQuick();
        void ObtainPhotoPermission(Action callback);
        void OpenOsPermissions();
        List<String> GetPhotoRepoDescriptors();
        List<String> GetMusicRepoDescriptors();
        void OpenBrowserCustomTab(String urlString);
        void CloseBrowserCustomTab();

        IAudioController GetAudioController();

        /// <summary>
        /// Scale defaults to 1.0 and transparency to true when callers omit them.
        /// </summary>
        IImageCanvas CreateImageCanvas(
            Size size,
            double scale = 1.0,
            bool transparency = true
        );

        Boolean CheckIfDirectoryExists(String path);
        /// <summary>
        /// The action runs on content changes, and the Boolean reports whether monitoring started.
        /// </summary>
        Boolean StartMonitoringFolder(String folderPath, Action contentChangedAction);
        Boolean CheckIfSceenIsMaximazed();
        void SetDebugInfo(string debugInfo);
    }

    public interface IAudioController
    {
        void EnableRemoteControl(Action playAction, Action pauseAction);
        void DisableRemoteControl();
        /// <summary>
        /// The whole audio payload is passed at once as one byte array.
        /// </summary>
        void StartPlay(byte[] data);
        void StopPlay();
    }
}
