using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using syrinex.logger;

namespace syrinex.platform.wpf
{
    /// <summary>
    /// The WPF application and the program's start. One instance runs per user session: a further start hands its
    /// request to the running one as a WM_CUSTOM_IPC message and ends ("/quit" and "/screenshot" come from the jump
    /// list; anything else reactivates the window). "/autostart" marks the start at logon.
    /// </summary>
    public class App : Application
    {
        private static Mutex instance;

        internal static Window MessageBoxWindow { get; set; }
        internal static bool AutoStart { get; private set; }

        /// <summary>Closing the window hides it to the notification area instead of quitting.</summary>
        internal static bool IconizeOnClose { get; } = true;

        [STAThread]
        public static void Main(string[] args)
        {
            AutoStart = args.Contains("/autostart");
            uint request = args.Contains("/quit") ? IpcMessageKind.QUIT_APP
                           : args.Contains("/screenshot") ? IpcMessageKind.SCREENSHOT
                           : IpcMessageKind.REACTIVATE_INSTANCE;
            instance = new Mutex(true, @"Local\SYRINEX", out bool first);
            if ( !first )
            {
                NativeMethods.PostMessage(NativeMethods.HWND_BROADCAST, NativeMethods.WM_CUSTOM_IPC,
                                          (IntPtr)IpcMessageHandle.LOGIN_WINDOW, (IntPtr)request);
                return;
            }
            // No instance runs for "/quit" to end.
            if ( request == IpcMessageKind.QUIT_APP )
                return;

            // The folders MainWindow reads come from the platform, and the logger's database migration needs it.
            PlatformSupport.Initialize(new PlatformSupportMethods());
            Logger.Initialize(Logger.LogLevel.Info, Path.Combine(PlatformSupport.LocalAppDataFolder, "logs"));

            // 002 resolves HoverParentEffect in the group "efficient"; the assembly's one ResolutionGroupName is
            // Module.Id (TooltipEffect.cs), so this second group is registered here, before any page is built.
            Xamarin.Forms.Internals.Registrar.RegisterEffects("efficient",
                new[] { new Xamarin.Forms.ExportEffectAttribute(typeof(HoverParentEffect), nameof(HoverParentEffect)) });

            new App().Run(new MainWindow());
        }

        /// <summary>Starts the program anew and ends this instance.</summary>
        internal static void Restart()
        {
            instance.ReleaseMutex();
            instance.Dispose();
            Process.Start(Environment.ProcessPath);
            Current.Shutdown();
        }
    }
}
