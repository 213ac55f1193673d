/*
 * Application root that picks the first page from saved local settings and applies a saved theme.
 * For some saved states it starts a module build on a background thread. A static flag and a
 * static continuation let the build thread and the UI thread hand over the switch to the file
 * page, whichever of them finishes last. It also shows application errors on an error page on the
 * main thread, logs lifecycle events, raises AppOnResume, and offers static helpers for
 * preferences, keys, Unix time and thread start.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using syrinex.util.common;
using syrinex.logger;
using syrinex.platform;
using Task = System.Threading.Tasks.Task;

namespace syrinex.ui.helper
{
    public class CrossplatformApp : Application, IApplicationErrorHandler
    {
        public const string DEFAULT_REPO_NAME = "Main Folder";

        /// <summary>
        /// Holds the pending main-page switch stored by the UI side; Interlocked.Exchange lets
        /// either thread take it and leave null behind.
        /// </summary>
        private static volatile System.Action s_ActionKeys;
        /// <summary>
        /// Set by AfterModuleBuild; nothing in this class resets it.
        /// </summary>
        private static volatile bool s_BuildCompleted;

        /// <summary>
        /// Raised at the end of OnResume; it is static, so subscribers need no reference to the
        /// app.
        /// </summary>
        public static event EventHandler<EventArgs> AppOnResume;

        /// <summary>
        /// Runs on the build thread; if the continuation is already set, the main page switch
        /// is posted from there to the main thread.
        /// </summary>
        public static void AfterModuleBuild()
        {
            // Set before taking the continuation; the UI side stores its continuation before it
            // checks completion again, so one of the two sides takes it, and only once.
            s_BuildCompleted = true;

            var continuation = System.Threading.Interlocked.Exchange(ref s_ActionKeys, null);
            if (continuation != null)
            {
                // The switch is posted because this runs on the build thread and the switch
                // changes pages.
                Device.BeginInvokeOnMainThread(continuation);
            }
        }

        public CrossplatformApp(PlatformKind platformKind)
        {
            ThreadUtils.CurrentFlowName.Value = Module.t<string>(2138151320);

            // Registers this instance as the handler that receives OnApplicationError calls.
            ThreadUtils.SetApplicationErrorHandler(this);

            // SyncStatePage receives the startup routine as a delegate: load settings, apply the
            // theme, clear password data, then choose the first view.
            var mainPage = new SyncStatePage(delegate {
                var (savedState, themeName, accountGuid) = LocalSettingsStore.LoadSettings();

                ThemeLoader themeLoader;
                // A theme is applied only for a non-empty name; any failure while loading it is
                // ignored and the default look stays.
                if (themeName != null && themeName.Length > 0)
                {
                    try
                    {
                        // The second constructor argument tells ThemeLoader whether the name is one
                        // of the built-in defaults, compared ordinally.
                        if (ThemeLoader.builtInThemeNames.Contains(themeName, StringComparer.Ordinal))
                        {
                            themeLoader = new ThemeLoader(themeName, true);
                            ThemeManager.Instance.SetSettings(themeLoader);
                        }
                        else
                        {
                            themeLoader = new ThemeLoader(themeName, false);
                            ThemeManager.Instance.SetSettings(themeLoader);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // Runs on every start path, before any first view is shown.
                AppServices.AppServices.ClearPasswordData();

                // savedState selects the first view: Verbose or any unlisted value shows
                // IntroPage, Warning shows ActivateEmailPage, Error builds the modules and then
                // shows FilePage, and Information builds them while DeviceInfoPage shows.
                switch (savedState)
                {
                    case LogLevel2.Verbose:
                    default:
                        SyncStatePage.Current.ShowView(new IntroPage(), false);
                        break;

                    case LogLevel2.Warning:
                        SyncStatePage.Current.ShowView(new ActivateEmailPage(), false);
                        break;

                    case LogLevel2.Error:
                        // BuildModules runs on a new background thread and gets AfterModuleBuild
                        // and accountGuid as its arguments.
                        ThreadUtils.StartBackgroundThread<Action, string>(Module.r<string>(-17451854), AppServices.AppServices.BuildModules, AfterModuleBuild, accountGuid);

                        // The build already finished, so the splash page is skipped.
                        if (s_BuildCompleted)
                        {
                            SwitchToMainPage();
                        }
                        else
                        {
                            // The continuation is stored before the splash page is shown and
                            // before the flag is read again.
                            System.Threading.Interlocked.Exchange(ref s_ActionKeys, SwitchToMainPage);
                            SyncStatePage.Current.ShowView(new SplashPage(), false);
                            // The build may have finished before the continuation was stored.
                            if (s_BuildCompleted)
                            {
                                System.Threading.Interlocked.Exchange(ref s_ActionKeys, null)?.Invoke();
                            }
                        }

                        break;

                    case LogLevel2.Information:
                    {
                        // Unlike the Error case, no continuation is stored here, so
                        // AfterModuleBuild finds none unless one was stored earlier, and
                        // DeviceInfoPage stays on screen.
                        ThreadUtils.StartBackgroundThread<Action, string>(Module.aa<string>(409192821), AppServices.AppServices.BuildModules, AfterModuleBuild, accountGuid);
                        SyncStatePage.Current.ShowView(new DeviceInfoPage(true), false);
                        break;
                    }
                }
            });

            if (platformKind == PlatformKind.IOS)
            {
                // On iOS the page keeps its content inside the safe area.
                Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(mainPage, true);
            }

            MainPage = mainPage;
        }

        /// <summary>
        /// Both Disable methods below use Preferences without a null check, so call them only while
        /// this returns true.
        /// </summary>
        public static bool ShowCheckboxes()
        {
            return AppServices.AppServices.Preferences != null;
        }

        public static void DisableConfirmExit()
        {
            AppServices.AppServices.Preferences.AllowsConfirmExit = false;
        }

        public static void DisableBaloonOnIconize()
        {
            AppServices.AppServices.Preferences.AllowsConfirmExit = false;
        }

        /// <summary>
        /// Page handlers see the key first. Their result is returned for any key except an
        /// unhandled Ctrl+R; for example, an unhandled Ctrl+R adds EnterCodePage and returns true.
        /// </summary>
        public static bool OnKeyPressed(SyrinexKeyCode key)
        {
            bool handled = PlatformSupport.RaiseKeyPressed(key);
            if (handled || key != SyrinexKeyCode.CTRL_R)
            {
                return handled;
            }
            // Ctrl+R, which the pages leave, opens the licence code entry.
            SyncStatePage.Current.AddView(new EnterCodePage());
            return true;
        }

        public static long TicksToUnixTime(long ticks)
        {
            return UnixTime.ToUnixSeconds(ticks);
        }

        public static DateTime UnixTimeStampToDateTimeUtc(long unixTimeStamp)
        {
            return UnixTime.FromUnixSeconds(unixTimeStamp);
        }

        /// <summary>
        /// threadStart and action pass straight to ThreadUtils.StartBackgroundThread, and the
        /// started thread is returned.
        /// </summary>
        public static System.Threading.Thread Start(string threadStart, Action action)
        {
            return ThreadUtils.StartBackgroundThread(threadStart, action);
        }

        protected override void OnStart()
        {
            // Handle when your app starts
            LogSender.Info(Module.w<string>(1121596809));
            // Shows a message on the current sync-state page each time the app starts.
            SyncStatePage.Current.ShowMessage(Module.ae<string>(374185832));

            base.OnStart();
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
            LogSender.Info(Module.u<string>(-122713434));
            base.OnSleep();
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
            LogSender.Info(Module.ab<string>(-1175991387));
            base.OnResume();

            // Subscribers are notified after base.OnResume and the log entry.
            AppOnResume?.Invoke(this, EventArgs.Empty);
        }

        public void OnApplicationError(string message, string requestId, string date)
        {
            // The error page is shown on the main thread, whichever thread reported the error.
            Device.BeginInvokeOnMainThread(() => {
                SyncStatePage.ShowViewOnce(new ErrorPage(message, requestId, date));
            });
        }

        /// <summary>
        /// The continuation used by the Error startup state. It shows a message, then FilePage with
        /// true as the second ShowView argument, where the startup pages pass false.
        /// </summary>
        private void SwitchToMainPage()
        {
            SyncStatePage.Current.ShowMessage(Module.v<string>(-1244473992));
            var page = new FilePage();
            SyncStatePage.Current.ShowView(page, true);
        }
    }
}
