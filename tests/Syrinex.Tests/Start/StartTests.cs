using System;
using System.IO;
using System.Reflection;
using System.Threading;
using syrinex.platform;
using syrinex.ui;
using syrinex.util.common;
using Syrinex.Host;
using Syrinex.Tests.Ui;
using Xamarin.Forms;
using Xunit;

namespace Syrinex.Tests.Start
{
    /// <summary>
    /// The program's start as the host makes it (MainWindow's part): CrossplatformApp picks the first screen from the
    /// saved state. Building the modules stops at the file index's first hidden statement here, which the program
    /// reports as an application error: the error page, with navigation locked.
    /// </summary>
    [Collection("Shell")]
    public class StartTests
    {
        private static readonly FieldInfo LockCount = typeof(SyncStatePage).GetField("blockingViewCount", BindingFlags.NonPublic | BindingFlags.Static);

        private static HostSession Launch(LogLevel2? savedState)
        {
            File.Delete(Path.Combine(TestEnvironment.Platform.GetLocalAppDataFolder(), LocalSettingsStore.FileName));
            if (savedState != null) LocalSettingsStore.SaveSettings(savedState.Value);
            LockCount.SetValue(null, 0L);
            var session = new HostSession(HeadlessUi.Ui);
            session.Launch();
            return session;
        }

        private static View WaitFor<T>(HostSession session)
        {
            for (int i = 0; i < 100 && !(session.CurrentView is T); i++) Thread.Sleep(50);
            return session.CurrentView;
        }

        [Fact]
        public void Each_saved_state_opens_its_first_screen()
        {
            try
            {
                Assert.IsType<IntroPage>(Launch(null).CurrentView);
                Assert.IsType<ActivateEmailPage>(Launch(LogLevel2.Warning).CurrentView);

                // Set up: the splash while the modules build, then the file page; the build stops at hidden SQL.
                var session = Launch(LogLevel2.Error);
                Assert.IsType<ErrorPage>(WaitFor<ErrorPage>(session));
                Assert.Contains("SqliteException", session.Screen());

                // The device is not named yet: its page, while the modules build.
                session = Launch(LogLevel2.Information);
                Assert.True(session.CurrentView is DeviceInfoPage || session.CurrentView is ErrorPage);
                Assert.IsType<ErrorPage>(WaitFor<ErrorPage>(session));
            }
            finally
            {
                LockCount.SetValue(null, 0L);
                ThreadUtils.SetApplicationErrorHandler(null);
            }
        }

        [Fact]
        public void An_application_error_shows_the_error_page_and_locks_navigation()
        {
            try
            {
                var session = Launch(null);
                HeadlessUi.Run(() => session.App.OnApplicationError("crash text", "42", "2026-12-14"));
                Assert.IsType<ErrorPage>(WaitFor<ErrorPage>(session));
                Assert.Contains("42 => 2026-12-14", session.Screen());

                HeadlessUi.Run(() => SyncStatePage.Current.ShowView(new IntroPage(), false));
                session.Execute("tap btnGetLogs");
                Assert.IsType<ErrorPage>(session.CurrentView);
            }
            finally
            {
                LockCount.SetValue(null, 0L);
                ThreadUtils.SetApplicationErrorHandler(null);
            }
        }

        [Fact]
        public void The_menu_opens_files_settings_about_and_status()
        {
            try
            {
                foreach (var (item, page) in new[] { ("FileTransfer", typeof(FilePage)), ("StringToolTipAbout", typeof(SettingsPage)), ("StringToolTipStatus", typeof(AboutPage)), ("txtSummaryInfo", typeof(StatusPage)) })
                {
                    // A page with the menu, as the start shows the file page once the modules are built. Each entry
                    // opens its page; the pages then read the modules, which can't be built here.
                    var session = Launch(null);
                    HeadlessUi.Run(() => SyncStatePage.Current.ShowView(new ContentView(), true));
                    Assert.Null(session.Execute("tap btnArrow"));
                    var error = session.Execute("tap " + item);
                    Assert.True(error == null || error.StartsWith(nameof(NullReferenceException)), error);
                    Assert.IsType(page, session.CurrentView);
                }
            }
            finally
            {
                ThreadUtils.SetApplicationErrorHandler(null);
            }
        }
    }
}
