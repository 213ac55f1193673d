/*
 * Hosts the cross-platform Forms app in a WPF window and adds the Windows desktop behaviour around
 * it: tray icon, jump list, closing to the tray, keyboard forwarding, screenshots and a
 * window-size config file. The constructor sizes the window from the static windowConfig, loads
 * the app, hooks WndProc and starts DelayedInitThread. That thread restores the saved minimised
 * state, builds the tray icon and jump list on the UI thread, then starts a thread that polls the
 * config file. Quit requests from the tray, IPC messages or the jump list go through
 * ConfirmAndClose, which sets exitConfirmationFlag under exitConfirmationLck and posts WM_CLOSE.
 * MainWindow_Closing reads that flag to decide between closing and hiding.
 */
#nullable enable
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Win32;
using Octane.Xamarin.Forms.VideoPlayer.WPF;
using Syncfusion.Licensing;
using Syncfusion.SfDataGrid.XForms.WPF;

using syrinex.logger;
using syrinex.ui.helper;

using Xamarin.Forms;
using Xamarin.Forms.Platform.WPF;

namespace syrinex.platform.wpf
{
    public partial class MainWindow : FormsApplicationPage
    {
        #region constants

        /// <summary>
        /// Shared labels: MENU_TEXT_BROWSE and MENU_TEXT_QUIT appear in both the tray menu and the
        /// jump list, MENU_TEXT_SHOW only in the tray menu, and MENU_TEXT_SCREENSHOT only in the
        /// jump list.
        /// </summary>
        private static readonly string MENU_TEXT_SHOW       = "Open TotalSync app";
        private static readonly string MENU_TEXT_BROWSE     = "Open TotalSync folder";
        private static readonly string MENU_TEXT_SCREENSHOT = "Take Screenshot";
        private static readonly string MENU_TEXT_QUIT       = "Quit TotalSync";

        #endregion
        #region class variables

        /// <summary>
        /// Assigned near the end of the constructor, after LoadApplication, so GetMainWindow
        /// returns null and GetMainWindowHwnd returns IntPtr.Zero until then.
        /// </summary>
        private static MainWindow       mainWindow = null;

        #endregion
        #region instance variables

        private readonly object             iconLck = new object();
        /// <summary>
        /// Guards exitConfirmationDialog and exitConfirmationFlag, which ConfirmAndClose writes and
        /// IsOkToClose reads on behalf of MainWindow_Closing.
        /// </summary>
        private readonly object             exitConfirmationLck = new object();

        /// <summary>
        /// Filled by EnsureHandle before the window is first shown; used for the message hook, for
        /// posting WM_CLOSE and by GetMainWindowHwnd.
        /// </summary>
        private nint                        hwnd;
        private System.Windows.Media.ImageSource normalIcon;
        private System.Windows.Media.ImageSource warningIcon;
        private System.Windows.Media.ImageSource errorIcon;

        /// <summary>
        /// Read by MainWindow_Closing: only when it is NORMAL does a cancelled close hide the
        /// window to the tray and save "clock".
        /// </summary>
        private AppStatus                   desiredAppStatus;

        private AppStatus                   displayingAppStatus;
        /// <summary>
        /// Null until SetupTaskbarIcon runs from DelayedInitThread, and reset to null in
        /// MainWindow_Closed. SetNotificationIconMenuText and the balloon in MainWindow_Closing
        /// dereference it with !, while Reactivate uses ?. and tolerates null.
        /// </summary>
        private TaskbarIcon?                tbi;
        private ExitConfirmationDialog?     exitConfirmationDialog;
        /// <summary>
        /// Only ever set to true in this file, and with |= in the dialog path, so a later cancelled
        /// dialog cannot undo an earlier confirmation.
        /// </summary>
        private bool                        exitConfirmationFlag;
        /// <summary>
        /// Built by ParseWindowConfig during type initialization, before any constructor runs.
        /// WindowConfigThread later replaces the whole object, so readers see either the old or the
        /// new config.
        /// </summary>
        private static WindowConfig         windowConfig = ParseWindowConfig();

        #endregion
        #region public interface

        public MainWindow()
        {
            // Creating the handle here, before the window is shown, makes hwnd valid for the hook
            // added at the end of the constructor and for PostMessage.
            this.hwnd = new WindowInteropHelper(this).EnsureHandle();

            // Only positive sizes are applied; with no config file both stay 0 and the size
            // declared for the window is kept.
            if ( windowConfig.Width > 0 )
                Width = windowConfig.Width;
            if ( windowConfig.Height > 0 )
                Height = windowConfig.Height;
            if ( windowConfig.maximize )
                WindowState = WindowState.Maximized;

            SyncfusionLicenseProvider.RegisterLicense(
                "YOUR_SYNCFUSION_LICENSE_KEY");

            InitializeComponent();

            // Forms.Init must run before LoadApplication; the two renderer Init calls register the
            // video player and data grid renderers with Forms.
            Forms.Init();
            FormsVideoPlayer.Init();
            SfDataGridRenderer.Init();

            LoadApplication(new CrossplatformApp(PlatformKind.WPF));
            App.MessageBoxWindow = this;
            Title = "TotalSync (version 2.21)";

            // Published before the delayed-init thread starts, so code running on that thread and
            // static lookups see this instance.
            mainWindow = this;

            // The constructor returns while this thread sleeps; the thread sends all window work
            // back to the UI thread.
            CrossplatformApp.Start("delayed-init-thread", DelayedInitThread);

            // On autostart the window starts minimised; DelayedInitThread then chooses restored,
            // taskbar or hidden from minimized.txt.
            if ( App.AutoStart )
                WindowState = WindowState.Minimized;

            // Added last; WndProc only observes messages and always leaves handled false, so
            // normal processing continues.
            HwndSource.FromHwnd(this.hwnd).AddHook(new HwndSourceHook(WndProc));
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            // In screenshot mode the command bar and app bar are collapsed to zero height and the
            // window border removed, so a rendered image holds only content. This is reapplied on
            // every activation. The first two template parts are cast directly and must exist; the
            // app bar is optional.
            if ( windowConfig.takeScreenshots )
            {
                var bar1 = (System.Windows.Controls.Grid) Template.FindName("PART_CommandsBar", this);
                bar1.MaxHeight = 0;
                var bar2 = (Border) Template.FindName("BorderWindow", this);
                bar2.BorderThickness = new System.Windows.Thickness(0);
                var bar3 = Template.FindName("PART_TopAppBar", this) as Xamarin.Forms.Platform.WPF.Controls.FormsAppBar;
                if ( bar3 != null )
                    bar3.MaxHeight = 0;
            }
        }

        #endregion
        #region private implementation

        /// <summary>
        /// Chosen when the saved state starts with "no"; Show is needed because the window may be
        /// hidden, and Activate brings it to the front.
        /// </summary>
        private void SetAppWindowUnminimized()
        {
            WindowState = WindowState.Normal;
            ShowSafely();
            this.Activate();
        }

        /// <summary>
        /// The "clock" state: the window is hidden entirely and only the tray icon remains.
        /// </summary>
        private void SetAppWindowMinimizedToClock()
        {
            HideSafely();
        }

        /// <summary>
        /// Show is called after minimising because a hidden window would otherwise have no taskbar
        /// button.
        /// </summary>
        private void SetAppWindowMinimizedToTaskbar()
        {
            WindowState = WindowState.Minimized;
            ShowSafely();
        }

        private void DelayedInitThread()
        {
            Thread.Sleep(250);

            var prefix = Logger.GetLogPrefix();

            // The saved word is matched by prefix, so "taskbar\r\n" still counts as taskbar. A
            // missing file, an unreadable file or any other text, "clock" included, hides the
            // window to the tray. Each Wait blocks this thread until the UI thread has finished,
            // which keeps the steps in order.
            if ( App.AutoStart )
            {
                string? savedState = null;
                try
                {
                    savedState = File.ReadAllText(Path.Combine(PlatformSupport.LocalAppDataFolder,
                                                               "minimized.txt"));
                } catch (Exception ) {
                }

                if ( savedState != null
                     && savedState.StartsWith("no", StringComparison.Ordinal) )
                {
                    Device.InvokeOnMainThreadAsync(SetAppWindowUnminimized).Wait();
                }
                else if ( savedState != null
                          && savedState.StartsWith("taskbar", StringComparison.Ordinal) )
                {
                    Device.InvokeOnMainThreadAsync(SetAppWindowMinimizedToTaskbar).Wait();
                }
                else
                {
                    Device.InvokeOnMainThreadAsync(SetAppWindowMinimizedToClock).Wait();
                }
            }

            // The tray icon must exist before anything calls SetNotificationIconMenuText
            // or ShowCustomBalloon, which both dereference tbi.
            Device.InvokeOnMainThreadAsync(SetupTaskbarIcon).Wait();
            // Waiting here means the jump list exists before the config watcher starts.
            Device.InvokeOnMainThreadAsync(SetJumpListItems).Wait();

            CrossplatformApp.Start("window-config-thread", WindowConfigThread);
        }

        /// <summary>
        /// Loads app-icon-tray.png from the executing assembly's folder and turns it into a GDI
        /// icon handle for the tray. PopupActivationMode.All lets any mouse button open the context
        /// menu.
        /// </summary>
        private void SetupTaskbarIcon()
        {
            var icon = new System.Drawing.Bitmap(Path.Combine(Directory.GetParent(System.Reflection.Assembly.GetExecutingAssembly().Location).FullName,
                                                              "app-icon-tray.png"));
            var hIcon = icon.GetHicon();
            this.tbi = new TaskbarIcon();
            this.tbi.Icon = System.Drawing.Icon.FromHandle(hIcon);
            this.tbi.ToolTipText = "TotalSync";
            this.tbi.MenuActivation = PopupActivationMode.All;

            SetNotificationIconMenuText();
        }

        /// <summary>
        /// Clears and rebuilds the tray menu (Show, Browse, Quit in that order), so calling it
        /// again does not duplicate entries. The ContextMenu is created on first use; tbi must
        /// already exist.
        /// </summary>
        internal void SetNotificationIconMenuText()
        {
            ContextMenu? cm = this.tbi!.ContextMenu;
            if ( cm == null )
            {
                cm = new ContextMenu();
                this.tbi.ContextMenu = cm;
            }

            var items = cm.Items;
            items.Clear();

            var miShow = new System.Windows.Controls.MenuItem();
            miShow.Header = MENU_TEXT_SHOW;
            miShow.Click += MenuItemShow_Click;
            items.Add(miShow);

            var miBrowse = new System.Windows.Controls.MenuItem();
            miBrowse.Header = MENU_TEXT_BROWSE;
            miBrowse.Click += MenuItemBrowse_Click;
            items.Add(miBrowse);

            var miQuit = new System.Windows.Controls.MenuItem();
            miQuit.Header = MENU_TEXT_QUIT;
            miQuit.Click += MenuItemQuit_Click;
            items.Add(miQuit);
        }

        /// <summary>
        /// The Browse task uses the folder itself as its ApplicationPath, so the shell opens it.
        /// The screenshot task, added only in screenshot mode, and the Quit task point at the
        /// executing assembly's path with /screenshot or /quit. A null icon path with index -1
        /// gives no icon.
        /// </summary>
        private void SetJumpListItems()
        {
            var mainFolder = Path.Combine(PlatformSupport.RepoParentFolder, "Main Folder");
            var me = System.Reflection.Assembly.GetExecutingAssembly().Location;

            var jl = new JumpList();
            // The list is attached to the application first; the shell only sees the tasks when
            // Apply runs at the end.
            JumpList.SetJumpList(System.Windows.Application.Current, jl);

            var jt = new JumpTask();
            jt.Title = jt.Description = MENU_TEXT_BROWSE;
            jt.ApplicationPath = mainFolder;
            jt.IconResourcePath = null;
            jt.IconResourceIndex = -1;
            jt.Arguments = null;
            jl.JumpItems.Add(jt);

            if ( windowConfig.takeScreenshots )
            {
                jt = new JumpTask();
                jt.Title = jt.Description = MENU_TEXT_SCREENSHOT;
                jt.ApplicationPath = me;
                jt.IconResourcePath = null;
                jt.IconResourceIndex = -1;
                jt.Arguments = "/screenshot";
                jl.JumpItems.Add(jt);
            }

            jt = new JumpTask();
            jt.Title = jt.Description = MENU_TEXT_QUIT;
            jt.ApplicationPath = me;
            jt.IconResourcePath = null;
            jt.IconResourceIndex = -1;
            jt.Arguments = "/quit";
            jl.JumpItems.Add(jt);

            jl.Apply();
        }

        internal static MainWindow? GetMainWindow()
        {
            return mainWindow;
        }

        internal static IntPtr GetMainWindowHwnd()
        {
            var mw = mainWindow;
            return mw == null ? IntPtr.Zero : mw.hwnd;
        }

        /// <summary>
        /// WPF throws InvalidOperationException when Show or Hide is called on a window that is
        /// closing or closed. These wrappers ignore it, so tray and startup code never fail at that
        /// point.
        /// </summary>
        private void ShowSafely()
        {
            try
            {
                base.Show();
            }
            catch (InvalidOperationException)
            {
            }
        }

        private void HideSafely()
        {
            try
            {
                base.Hide();
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Custom IPC messages carry the sender in wParam and the request kind in lParam. They are
        /// handled later through BeginInvoke, so the window procedure returns at once. Minimize and
        /// restore system commands record "taskbar" or "no" for the next autostart.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if ( msg == NativeMethods.WM_CUSTOM_IPC )
            {
                Dispatcher.BeginInvoke((Action) delegate { IpcMessageHandler(wParam, lParam); });
            }

            // Need to intercept minimize and restore in order to remember the minimized state
            //
            if ( msg == NativeMethods.WM_SYSCOMMAND && wParam == NativeMethods.SC_MINIMIZE )
            {
                Dispatcher.BeginInvoke((Action<string>) TryWriteMinStateToFile, "taskbar");
            }
            if ( msg == NativeMethods.WM_SYSCOMMAND && wParam == NativeMethods.SC_RESTORE )
            {
                Dispatcher.BeginInvoke((Action<string>) TryWriteMinStateToFile, "no");
            }

            handled = false;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Each check is a separate if on an exact (sender, kind) pair. A quit request from the
        /// login window may prompt; the backend's no-prompt kind closes without asking.
        /// </summary>
        private void IpcMessageHandler(IntPtr wParam, IntPtr lParam)
        {
            if ( wParam == IpcMessageHandle.LOGIN_WINDOW && lParam == IpcMessageKind.QUIT_APP )
            {
                ConfirmAndClose(true);
            }

            if ( wParam == IpcMessageHandle.LOGIN_WINDOW && lParam == IpcMessageKind.REACTIVATE_INSTANCE )
            {
                Reactivate();
            }

            if ( wParam == IpcMessageHandle.LOGIN_WINDOW && lParam == IpcMessageKind.SCREENSHOT )
            {
                TakeScreenshot(windowConfig.screenshotScale);
            }

            if ( wParam == IpcMessageHandle.BACKEND && lParam == IpcMessageKind.QUIT_APP_NO_PROMPT )
            {
                ConfirmAndClose(false);
            }
        }

        /// <summary>
        /// The device scale comes from TransformToDevice (1.0 at 96 DPI, 1.5 at 144) and is
        /// multiplied by the configured scale. For a 1000x700 window at 1.5 with scale 2, dpix is
        /// 3, the bitmap is 3000x2100 pixels at 288 DPI, and the suggested file name is
        /// "3000x2100.png".
        /// </summary>
        private void TakeScreenshot(double scale)
        {
            var prefix = Logger.GetLogPrefix();
            Logger.Info3(prefix, "Taking a screenshot.");

            double dpix = 1;
            double dpiy = 1;
            var source = PresentationSource.FromVisual(this);
            if ( source?.CompositionTarget != null )
            {
                var matrix = source.CompositionTarget.TransformToDevice;
                dpix = matrix.M11;
                dpiy = matrix.M22;
            }
            dpix *= scale;
            dpiy *= scale;

            var size = new System.Windows.Rect(0, 0, ActualWidth, ActualHeight);
            // The int casts drop fractional pixels, so a width of 1000.5 times 3 becomes 3001.
            var surface = new RenderTargetBitmap((int) (size.Width*dpix), (int) (size.Height*dpiy), 96*dpix, 96*dpiy, PixelFormats.Pbgra32);
            surface.Render(this);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(surface));
            // The PNG is decoded again into a System.Drawing.Bitmap to read its pixel size for the
            // file name, and is saved from that bitmap.
            var stream = new MemoryStream();
            encoder.Save(stream);
            stream.Flush();
            stream.Seek(0, SeekOrigin.Begin);

            using var original = new System.Drawing.Bitmap(stream);

            var filename = original.Width.ToString("D")+"x"+original.Height.ToString("D")+".png";
            var ofd = new SaveFileDialog();
            ofd.Filter = "Screenshot (*.png)|*.png";
            ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            ofd.FileName = filename;
            ofd.OverwritePrompt = true;

            var res = ofd.ShowDialog();
            // ShowDialog returns a nullable bool; both null and false mean no file was chosen, and
            // nothing is written.
            if ( res == null || res == false )
                return;

            var outputFilename = ofd.FileName;
            Logger.Info3(prefix, "Saving the screenshot to "+outputFilename);

            using Stream fileStream = File.Create(outputFilename);
            original.Save(fileStream, ImageFormat.Png);
        }

        /// <summary>
        /// Checks run in order: close-to-tray disabled, Windows shutting down, then a confirmed
        /// exit all let the close go ahead. Anything else cancels it and minimises the window. For
        /// example, clicking X with no confirmation and status NORMAL hides the window, saves
        /// "clock" and may show a balloon.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            var prefix = Logger.GetLogPrefix();

            if ( !App.IconizeOnClose )
            {
                Logger.Info3(prefix, "User disabled minimize to clock area. Exiting the program and not minimizing it.");
                return;
            }

            // A non-zero SM_SHUTTINGDOWN means the session is ending, so the close is not
            // cancelled.
            if ( NativeMethods.GetSystemMetrics(NativeMethods.SM_SHUTTINGDOWN) != 0 )
            {
                Logger.Info3(prefix, "Windows is shutting down. Exiting the program and not minimizing it.");
                return;
            }

            if ( IsOkToClose() )
            {
                Logger.Info3(prefix, "Allowing the window to close.");
                return;
            }

            Logger.Info3(prefix, "Minimizing the window.");

            // Keep working anyway.
            WindowState = WindowState.Minimized;

            // Only when desiredAppStatus is NORMAL is the window hidden to the clock area and that
            // choice saved; otherwise it stays minimised on the taskbar.
            if ( desiredAppStatus == AppStatus.NORMAL )
            {
                Logger.Info3(prefix, "Hiding the window and showing notification balloon.");
                TryWriteMinStateToFile("clock");
                HideSafely();

                // The balloon slides in, lasts 5000 ms, and is shown only when ShowCheckboxes is
                // true; tbi must already exist here.
                if ( CrossplatformApp.ShowCheckboxes() )
                {
                    var nb = new NotificationBalloon();
                    this.tbi!.ShowCustomBalloon(nb, PopupAnimation.Slide, 5000);
                }
            }
            // The close is cancelled for every status that reaches this point, so the window stays
            // alive whether it was hidden or only minimised.
            e.Cancel = true;
        }

        /// <summary>
        /// Disposing the icon removes it from the tray; clearing tbi makes Reactivate's balloon
        /// call skip it.
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            var t = this.tbi;
            if ( t != null )
            {
                t.Dispose();
                this.tbi = null;
            }
        }

        private void MenuItemShow_Click(object sender, RoutedEventArgs e)
        {
            Reactivate();
        }

        /// <summary>
        /// Starts Explorer with the same folder the jump list's Browse task uses.
        /// </summary>
        private void MenuItemBrowse_Click(object sender, RoutedEventArgs e)
        {
            var mainFolder = Path.Combine(PlatformSupport.RepoParentFolder, "Main Folder");

            var psi = new ProcessStartInfo();
            psi.Arguments = mainFolder;
            psi.FileName = "explorer.exe";
            Process.Start(psi);
        }

        private void MenuItemQuit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmAndClose(true);
        }

        /// <summary>
        /// Stores "no", "taskbar" or "clock" for DelayedInitThread to read on the next autostart.
        /// Any write failure is ignored, so a failure cannot stop a minimise, restore or close.
        /// </summary>
        internal void TryWriteMinStateToFile(string state)
        {
            try
            {
                File.WriteAllText(Path.Combine(PlatformSupport.LocalAppDataFolder,
                                               "minimized.txt"),
                                  state);
            } catch (Exception ) {
            }
        }

        /// <summary>
        /// The lock pairs with ConfirmAndClose's writes, which may come from a call that ran during
        /// a nested modal loop.
        /// </summary>
        private bool IsOkToClose()
        {
            lock (exitConfirmationLck)
            {
                return exitConfirmationFlag;
            }
        }

        /// <summary>
        /// Records "no" so a later autostart opens visible. Closes the tray balloon once the icon exists.
        /// </summary>
        internal void Reactivate()
        {
            // Showing before un-minimising matters because a hidden window must be visible before
            // its state change has any effect; the balloon is closed only if the tray icon exists.
            TryWriteMinStateToFile("no");

            this.ShowSafely();
            if ( this.WindowState == WindowState.Minimized )
                this.WindowState = WindowState.Normal;
            this.Activate();
            this.tbi?.CloseBalloon();
        }

        /// <summary>
        /// A prompt is shown only when ShowCheckboxes is true; otherwise asking is dropped and the
        /// flag is set directly. Before the prompt the window is reactivated, so the modal dialog
        /// has a visible owner. A second call, which can run while the first dialog's modal loop
        /// pumps messages, closes the earlier dialog and shows its own. When the flag is set,
        /// WM_CLOSE is posted and MainWindow_Closing lets the close through.
        /// </summary>
        internal void ConfirmAndClose(bool askUser)
        {
            var shouldMoveFocusToExitConfirmationDialog = CrossplatformApp.ShowCheckboxes();
            if ( askUser && !shouldMoveFocusToExitConfirmationDialog )
            {
                askUser = false; // And go on the non-blocking path instead.
            }

            if ( askUser )
            {
                Reactivate();

                // Stupid race condition when two threads are doing it and the
                // second one is doing it after the first is done but before
                // IsOkToClose() is called in MainWindow_Closing().
                //
                ExitConfirmationDialog ecd;
                lock (exitConfirmationLck)
                {
                    if (this.exitConfirmationDialog != null)
                    {
                        try
                        {
                            this.exitConfirmationDialog.Close();
                        } catch (Exception) {
                        }
                    }
                    this.exitConfirmationDialog = new ExitConfirmationDialog();
                    ecd = this.exitConfirmationDialog;
                }
                ecd.Owner = this;

                // ShowDialog blocks here until the dialog closes, either by the user or by a newer
                // call replacing it.
                var res = ecd.ShowDialog();
                if ( res != null )
                {
                    var foo = res == true;
                    foo.ToString(); // Suppress "pointless comparison" warning.
                }

                lock (exitConfirmationLck)
                {
                    // Only an explicit true counts. A null or false result, including the one from
                    // a replaced dialog, leaves any earlier confirmation in place.
                    exitConfirmationFlag |= res != null && res == true;
                }
            }
            else
            {
                lock (exitConfirmationLck)
                {
                    exitConfirmationFlag = true;
                }
            }

            if ( IsOkToClose() )
            {
                // Posting queues the close through the message loop instead of closing inside this
                // call, so Closing runs with the flag already set.
                NativeMethods.PostMessage(this.hwnd, NativeMethods.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Navigation and editing keys are forwarded only when no modifier is held. e.Handled takes
        /// OnKeyPressed's result, so keys the app does not consume still reach focused WPF
        /// controls.
        /// </summary>
        private void MainWindow_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch ( e.Key )
            {
                case System.Windows.Input.Key.Left:
                    if ( IsModifierStateNone() )
                        e.Handled = CrossplatformApp.OnKeyPressed(SyrinexKeyCode.LEFT);
                    break;
                case System.Windows.Input.Key.Right:
                    if ( IsModifierStateNone() )
                        e.Handled = CrossplatformApp.OnKeyPressed(SyrinexKeyCode.RIGHT);
                    break;
                case System.Windows.Input.Key.Down:
                    if ( IsModifierStateNone() )
                        e.Handled = CrossplatformApp.OnKeyPressed(SyrinexKeyCode.DOWN);
                    break;
                case System.Windows.Input.Key.Up:
                    if ( IsModifierStateNone() )
                        e.Handled = CrossplatformApp.OnKeyPressed(SyrinexKeyCode.UP);
                    break;
                case System.Windows.Input.Key.Return:
                    if ( IsModifierStateNone() )
                        e.Handled = CrossplatformApp.OnKeyPressed(SyrinexKeyCode.ENTER);
                    break;
                case System.Windows.Input.Key.Back:
                    if ( IsModifierStateNone() )
                        e.Handled = CrossplatformApp.OnKeyPressed(SyrinexKeyCode.BACKSPACE);
                    break;
                case System.Windows.Input.Key.Escape:
                    if ( IsModifierStateNone() )
                        e.Handled = CrossplatformApp.OnKeyPressed(SyrinexKeyCode.ESC);
                    break;
                case System.Windows.Input.Key.Tab:
                    if ( IsModifierStateNone() )
                        e.Handled = CrossplatformApp.OnKeyPressed(SyrinexKeyCode.TAB);
                    break;
                case System.Windows.Input.Key.R:
                    if ( IsModifierStateCtrl() )
                    {
                        var appDataFolder = PlatformSupport.LocalAppDataFolder;
                        var restartFile = Path.Combine(appDataFolder, "easy-restart.txt");
                        // Ctrl+R restarts only when easy-restart.txt exists; the key is forwarded
                        // as CTRL_R either way.
                        if ( File.Exists(restartFile) )
                        {
                            // Restart runs only when easy-restart.txt exists in the local app data
                            // folder; the key is forwarded as CTRL_R afterwards in either case.
                            App.Restart();
                        }
                        e.Handled = CrossplatformApp.OnKeyPressed(SyrinexKeyCode.CTRL_R);
                    }
                    break;
            }
        }

        /// <summary>
        /// Checks both left and right Shift, Ctrl, Windows and Alt keys; it returns true only when
        /// none of them is down.
        /// </summary>
        private bool IsModifierStateNone()
        {
            var shift = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift)
                        || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift);
            var ctrl = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl)
                       || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl);
            var winkey = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LWin)
                         || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RWin);
            var alt = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftAlt)
                      || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightAlt);
            return !shift && !ctrl && !winkey && !alt;
        }

        /// <summary>
        /// True only for Ctrl alone, so Ctrl+Shift+R or Ctrl+Alt+R does not count as CTRL_R.
        /// </summary>
        private bool IsModifierStateCtrl()
        {
            var shift = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift)
                        || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift);
            var ctrl = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl)
                       || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl);
            var winkey = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LWin)
                         || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RWin);
            var alt = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftAlt)
                      || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightAlt);
            return !shift && ctrl && !winkey && !alt;
        }

        /// <summary>
        /// Reads LocalApplicationData\SYRINEX\windowconfig.txt as trimmed name=value lines,
        /// skipping blank lines and lines that start with #. Names are case-insensitive: width and
        /// height take positive integers, maximize and screenshots take true or false, and scale
        /// takes a positive number. Bad lines are logged and skipped, and a later line overrides an
        /// earlier one. A missing file gives a default WindowConfig.
        /// </summary>
        private static WindowConfig ParseWindowConfig()
        {
            var config = new WindowConfig();

            var configFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                          "SYRINEX",
                                          "windowconfig.txt");
            if ( !File.Exists(configFile) )
                return config;

            var prefix = Logger.GetLogPrefix();
            Logger.Info3(prefix, "Found config file "+configFile);

            var trim = new [] { ' ', '\t', '\n', '\r' };
            var lines = File.ReadAllLines(configFile);
            for ( var i = 0; i < lines.Length; ++i )
            {
                var line = lines[i];
                line = line?.Trim(trim);
                if ( line == null || line.Length == 0 || line[0] == '#' )
                    continue;

                // Splitting on every '=' means "a=b=c" gives three parts and is rejected, not read
                // as name a with value "b=c".
                var parts = line.Split('=');
                if ( parts.Length != 2 )
                {
                    Logger.error(prefix, "ERROR. Ignoring invalid config file line. Expected name=value. Got '"+lines[i]+"'.");
                    continue;
                }

                var name = parts[0].Trim(trim);
                var value = parts[1].Trim(trim);

                if ( name.Equals("width", StringComparison.InvariantCultureIgnoreCase) )
                {
                    if ( !Int32.TryParse(value, out var n) || n <= 0 )
                    {
                        Logger.error(prefix, "ERROR. Ignoring invalid config file line. Value must be an integer > 0: '"+lines[i]+"'.");
                        continue;
                    }
                    config.Width = n;
                }
                else if ( name.Equals("height", StringComparison.InvariantCultureIgnoreCase) )
                {
                    if ( !Int32.TryParse(value, out var n) || n <= 0 )
                    {
                        Logger.error(prefix, "ERROR. Ignoring invalid config file line. Value must be an integer > 0: '"+lines[i]+"'.");
                        continue;
                    }
                    config.Height = n;
                }
                else if ( name.Equals("maximize", StringComparison.InvariantCultureIgnoreCase) )
                {
                    if ( value.Equals("true", StringComparison.InvariantCultureIgnoreCase) )
                    {
                        config.maximize = true;
                    }
                    else if ( value.Equals("false", StringComparison.InvariantCultureIgnoreCase) )
                    {
                        config.maximize = false;
                    }
                    else
                    {
                        Logger.error(prefix, "ERROR. Ignoring invalid config file line. Value must be true or false: '"+lines[i]+"'.");
                        continue;
                    }
                }
                else if ( name.Equals("screenshots", StringComparison.InvariantCultureIgnoreCase) )
                {
                    if ( value.Equals("true", StringComparison.InvariantCultureIgnoreCase) )
                    {
                        config.takeScreenshots = true;
                    }
                    else if ( value.Equals("false", StringComparison.InvariantCultureIgnoreCase) )
                    {
                        config.takeScreenshots = false;
                    }
                    else
                    {
                        Logger.error(prefix, "ERROR. Ignoring invalid config file line. Value must be true or false: '"+lines[i]+"'.");
                        continue;
                    }
                }
                else if ( name.Equals("scale", StringComparison.InvariantCultureIgnoreCase) )
                {
                    // Double.TryParse uses the current culture's number format, so how "1.5" is
                    // read depends on the user's locale settings.
                    if ( !Double.TryParse(value, out var n) || n <= 0 )
                    {
                        Logger.error(prefix, "ERROR. Ignoring invalid config file line. Value must be an a decimal: '"+lines[i]+"'.");
                        continue;
                    }
                    config.screenshotScale = n;
                }
                else
                {
                    Logger.error(prefix, "ERROR. Ignoring invalid config file line. Parameter "+name+" is unknown.");
                    continue;
                }
            }

            return config;
        }

        /// <summary>
        /// Waits 2 s, then stops for good if the file is absent at that moment. Otherwise it polls
        /// the write time once a second, reparses on any change, replaces windowConfig and
        /// reapplies the size on the UI thread. If the file is deleted, GetLastWriteTimeUtc returns
        /// a fixed early time instead of throwing, so the deletion counts as a change; the reparse
        /// then gives defaults.
        /// </summary>
        private void WindowConfigThread()
        {
            Thread.Sleep(2000);
            var configFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                          "SYRINEX",
                                          "windowconfig.txt");

            if ( !File.Exists(configFile) )
                return;

            var mtimeIncarnation = File.GetLastWriteTimeUtc(configFile);
            while ( true )
            {
                Thread.Sleep(1000);
                var mtime = File.GetLastWriteTimeUtc(configFile);
                if ( mtime.Ticks != mtimeIncarnation.Ticks )
                {
                    windowConfig = ParseWindowConfig();
                    mtimeIncarnation = mtime;

                    Device.BeginInvokeOnMainThread(UpdateWindowSizeFromConfig);
                }
            }
        }

        /// <summary>
        /// Applies only width and height from a reloaded config. Maximize is read only by the
        /// constructor, while the screenshot settings are picked up on the next activation or
        /// screenshot request.
        /// </summary>
        private void UpdateWindowSizeFromConfig()
        {
            if ( windowConfig.Width > 0 )
                Width = windowConfig.Width;
            if ( windowConfig.Height > 0 )
                Height = windowConfig.Height;
        }

        #endregion
    }
}
