/*
 * Holds one platform-specific IPlatformSupportMethods implementation in static state and routes
 * most members straight to it, so shared code can reach folders, the database, permissions,
 * dialogs, the browser, audio and drawing without knowing the platform. Initialize must run once
 * before any member that delegates, because those members dereference the stored implementation.
 * Initialize also caches the platform kind and the UI culture. Key presses reach subscribers
 * through RaiseKeyPressed. The debug flag is worked out lazily from the entry assembly's name and
 * then cached.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using syrinex.ui.helper;

namespace syrinex.platform
{
    public class PlatformSupport
    {
        /// <summary>
        /// Set only by Initialize. A non-null value also marks initialization as done, so a second
        /// Initialize call throws.
        /// </summary>
        private static IPlatformSupportMethods platform_support_methods;
        /// <summary>
        /// Read from the implementation once during Initialize; later changes reported by the
        /// implementation are not picked up here.
        /// </summary>
        private static PlatformKind platform_kind;
        /// <summary>
        /// Captured once during Initialize, so changes to CurrentUICulture afterwards are not
        /// reflected by UiCulture.
        /// </summary>
        private static CultureInfo effective_culture;
        /// <summary>
        /// Null until IsDebugVersion first runs, then holds its answer for all later calls.
        /// </summary>
        private static bool? is_debug_version;

        /// <summary>The folder of LocalAppDataFolder the installed themes live in (ThemeLoader reads them there).</summary>
        internal const string THEMES_DIR_NAME = "Themes";
        /// <summary>The format of the time stamps the log lines carry.</summary>
        internal const string TimestampFormat = "yyyy-MM-dd HH:mm:ss.fff";
        /// <summary>The prefix of a photo repository's name. Text not in the tree: its placeholder key (its own name).</summary>
        internal const string PC = nameof(PC);

        /// <summary>
        /// Subscribers always receive a null sender, since the class is static and has no instance
        /// to pass.
        /// </summary>
        internal static event EventHandler<SyrinexKeyEventArgs> KeyPressed;

        internal static bool RaiseKeyPressed(SyrinexKeyCode a) {
            // Copying the delegate into a local means a subscriber removed on another thread
            // between the null check and the call cannot leave a null invocation.
            var handler = PlatformSupport.KeyPressed;
            if (handler != null) {
                var ev = new SyrinexKeyEventArgs(a);
                // A multicast delegate calls each subscriber in turn with the same args object, so
                // whichever subscriber sets Handled last decides the result. With no subscribers
                // the method returns false.
                handler(null, ev);
                return ev.Handled;
            }
            return false;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)] 
        public static void Initialize(IPlatformSupportMethods implementation)
        {
            // carefully analyze the code in this method before you change anything!
            if (implementation == null) {
                throw new NullReferenceException(Module.ae<string>(-1360604556));
            }
            // Initialization is one-shot: a second call throws even when it passes the same
            // implementation.
            if (platform_support_methods != null) {
                throw new InvalidOperationException(Module.v<string>(-363778430));
            }

            PlatformSupport.platform_support_methods = implementation;
            platform_kind = platform_support_methods.GetPlatformKind();

            // CurrentUICulture is read on the calling thread, so the culture of the thread that
            // calls Initialize becomes the app-wide UiCulture.
            effective_culture = CultureInfo.CurrentUICulture;
            if (effective_culture == null) {
                // is this a client version that runs under linux? -> in this case, UICulture may not be set. 
                effective_culture = CultureInfo.InvariantCulture;
            }
        } // Initialize

        internal static PlatformKind CurrentPlatformKind {
            get { return platform_kind; }
        }

        internal static syrinex.orm.dbinterface.DBInterface Database {
            get { return platform_support_methods.GetDBInterface(); }
        }

        public static string LocalAppDataFolder {
            get { return platform_support_methods.GetLocalAppDataFolder(); }
        }

        public static string RepoParentFolder {
            get { return platform_support_methods.GetRepoParentFolder(); }
        }

        public static bool UsesRelativeRepoPaths {
            get { return platform_support_methods.GetUsesRelativeRepoPaths(); }
        }

        public static bool SupportsConserveMobileData {
            get { return platform_support_methods.GetSupportsConserveMobileData(); }
        }

        internal static CultureInfo UiCulture {
            get { return effective_culture; }
        }

        internal static void InitWebView(out string js_initial_url) {
            platform_support_methods.SetupWebView(out js_initial_url);
        }

        internal static string GetWifiSsidName() {
            return platform_support_methods.GetWlanSsidName();
        }

        internal static void OpenFolder(string folderName) {
            platform_support_methods.OpenFolder(folderName);
        }

        /// <summary>
        /// The async local function turns any exception thrown synchronously by the implementation
        /// (including a null implementation before Initialize) into a faulted task instead of an
        /// immediate throw from PickFileAsync.
        /// </summary>
        internal static Task<string> PickFileAsync() {
            return PickFileCoreAsync();

            async Task<string> PickFileCoreAsync() {
                return await platform_support_methods.OpenFileDialogAsync();
            } 
        }

        internal static void SetClipboardText(string js_result) {
            platform_support_methods.SetClipboardText(js_result);
        }

        internal static double GetMainDisplayDensity() {
            return platform_support_methods.GetMainDisplayDensity();
        }

        /// <summary>
        /// Same wrapping as PickFileAsync. The tuple's second item holds either a label or an error
        /// text, as its name shows; telling them apart is left to the caller.
        /// </summary>
        internal static Task<(string descriptor, string label_or_error)> AddRepositoryAsync(string folder_initial_uri_or_descriptor) {
            return AddRepositoryCoreAsync();

            async Task<(string descriptor, string label_or_error)> AddRepositoryCoreAsync()
            {
                return await platform_support_methods.AddRepository(folder_initial_uri_or_descriptor);
            }
        }

        internal static PermissionStatus CheckPhotoPermission() {
            return platform_support_methods.CheckPhotoPermissionQuick();
        }

        /// <summary>
        /// onFinished is handed to the implementation unchanged; this class does not decide when or
        /// on which thread it runs.
        /// </summary>
        internal static void ObtainPhotoPermission(Action onFinished) {
            platform_support_methods.ObtainPhotoPermission(onFinished);
        }

        internal static void OpenAppPermissionSettings() {
            platform_support_methods.OpenOsPermissions();
        }

        internal static List<string> GetPhotoRepositories() {
            return platform_support_methods.GetPhotoRepoDescriptors();
        }

        internal static List<string> GetMusicRepositories() {
            return platform_support_methods.GetMusicRepoDescriptors();
        }

        internal static void OpenBrowserTab(string initialUrl) {
            platform_support_methods.OpenBrowserCustomTab(initialUrl);
        }

        internal static void CloseBrowserTab() {
            platform_support_methods.CloseBrowserCustomTab();
        }

        internal static IAudioController AudioController() {
            return platform_support_methods.GetAudioController();
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        internal static bool IsDebugVersion() {
            // The local shadows the field so the cached value is read only once.
            var is_debug_version = PlatformSupport.is_debug_version;
            if (is_debug_version != null) {
                return (bool)is_debug_version;
            }
            var entry_assembly = Assembly.GetEntryAssembly();
            var name = entry_assembly.GetName().Name;
            #pragma warning disable 618
            // The entry assembly's simple name is compared case-sensitively with a fixed string. A
            // match means debug.
            var result = name.Equals(Module.ac<string>(-1504963583), StringComparison.Ordinal);
            #pragma warning restore 618
            // Two threads calling at the same moment may both compute the result, but they store
            // the same value.
            PlatformSupport.is_debug_version = result;
            return result;
        }

        /// <summary>
        /// The defaults, scale 1 and transparency on, are passed through unchanged to the
        /// implementation.
        /// </summary>
        internal static NGraphics.IImageCanvas CreateImageCanvas(NGraphics.Size size, double scale = 1, bool transparency = true)
        {
            return platform_support_methods.CreateImageCanvas(size, scale, transparency);
        }

        internal static bool DirectoryExists(string path) {
            return platform_support_methods.CheckIfDirectoryExists(path);
        }

        /// <summary>
        /// A folder can be watched (a monitor or a FileSystemWatcher pointed at it) when it exists.
        /// </summary>
        internal static bool CanWatchFolder(string path) {
            return DirectoryExists(path);
        }

        /// <summary>
        /// The bool comes from the implementation as is; this class keeps no record of which
        /// folders are being monitored.
        /// </summary>
        internal static bool StartFolderMonitor(string path, Action onChange) {
            return platform_support_methods.StartMonitoringFolder(path, onChange);
        }

        internal static bool IsScreenMaximized() {
            return platform_support_methods.CheckIfSceenIsMaximazed();
        }

        internal static void SwitchIcon(string folderName) {
        }
    } // class PlatformSupport
} // ns
