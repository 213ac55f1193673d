using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using syrinex.settings;
using syrinex.ui;
using syrinex.ui.helper;
using syrinex.util.common;
using syrinex.util.slim;
using Syrinex.Tests.Network;
using Syrinex.Tests.Ui;
using Xamarin.Forms;
using Xunit;

namespace Syrinex.Tests.Account
{
    /// <summary>
    /// The account pages as the user goes through them, in the shell, against the account-server stand-in. The
    /// preferences and the file index can't be built here (their SQL is hidden): the tests go up to where a page needs
    /// them and check the program's own error path there.
    /// </summary>
    [Collection("Shell")]
    public class AccountPagesTests
    {
        private sealed class Errors : IApplicationErrorHandler
        {
            public readonly ConcurrentQueue<string> Messages = new ConcurrentQueue<string>();
            public void OnApplicationError(string message, string requestId, string date) => Messages.Enqueue(message);
        }

        private static T F<T>(object o, string name) =>
            (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

        private static SyncStatePage NewShell()
        {
            var shell = new SyncStatePage(() => { });
            HeadlessUi.LayOut(shell, 1000, 700);
            return shell;
        }

        private static View Shown(SyncStatePage shell) => F<AbsoluteLayout>(F<object>(shell, "layout"), "absPanel").Children[0];

        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 600 && !HeadlessUi.Run(condition); i++) Thread.Sleep(50);
            Assert.True(HeadlessUi.Run(condition));
        }

        private static string NewEmail(string what) => what + "-" + Guid.NewGuid().ToString("N") + "@mail.example";

        /// <summary>The intro page of a fresh shell, and the form its button opens.</summary>
        private static (SyncStatePage, AuthorizationPage) OpenForm(string button)
        {
            var shell = NewShell();
            var intro = new IntroPage();
            shell.ShowView(intro, false);
            F<Button>(intro, button).SendClicked();
            return (shell, Assert.IsType<AuthorizationPage>(Shown(shell)));
        }

        [Fact]
        public void Intro_buttons_open_the_register_and_the_sign_in_form()
        {
            HeadlessUi.Run(() =>
            {
                var (shell, register) = OpenForm("btnGoToRegistration");
                Assert.True(F<RegistrationLayout>(register, "registerPanel").IsVisible);
                Assert.False(F<RegistrationLayout>(register, "providerPanel").IsVisible);

                shell.Back();
                var intro = Assert.IsType<IntroPage>(Shown(shell));
                F<Button>(intro, "btnGoToAuthorization").SendClicked();
                var signIn = Assert.IsType<AuthorizationPage>(Shown(shell));
                Assert.NotSame(register, signIn);
                Assert.False(F<RegistrationLayout>(signIn, "registerPanel").IsVisible);
                Assert.True(F<RegistrationLayout>(signIn, "providerPanel").IsVisible);
            });
        }

        [Fact]
        public void Register_with_a_missing_agreement_an_empty_field_a_bad_email_or_different_passwords_shows_its_message_and_sends_nothing()
        {
            var server = StandInServer.Instance;
            int accounts = server.AccountCount, mails = server.Mails.Count;
            HeadlessUi.Run(() =>
            {
                var (_, page) = OpenForm("btnGoToRegistration");
                var info = F<Label>(page, "lbInfoRegister");
                string Register(bool agree, string email, string password, string repeat)
                {
                    F<Switch>(page, "cbxAgreeMain").IsToggled = agree;
                    F<Entry>(page, "entrEmailRegister").Text = email;
                    F<Entry>(page, "entrPasswordRegister").Text = password;
                    F<Entry>(page, "entrRepeatPasswordRegister").Text = repeat;
                    F<Button>(page, "btnSignUp").SendClicked();
                    Assert.True(F<Button>(page, "btnSignUp").IsEnabled);
                    Assert.True(F<RegistrationLayout>(page, "registerPanel").IsVisible);
                    return info.Text;
                }

                Assert.Equal("You must agree with the user agreement.", Register(false, "a@mail.example", "secret", "secret"));
                Assert.Equal("Enter email, password and repeat password.", Register(true, "a@mail.example", "secret", ""));
                Assert.Equal("Enter email, password and repeat password.", Register(true, "  ", "secret", "secret"));
                Assert.Equal("Invalid email address.", Register(true, "a@mail", "secret", "secret"));
                Assert.Equal("Passwords don't match.", Register(true, "a@mail.example", "secret", "Secret"));
            });
            Assert.Equal((accounts, mails), (server.AccountCount, server.Mails.Count));
        }

        [Fact]
        public void Register_then_activate_then_name_the_device_against_the_stand_in_server()
        {
            var server = StandInServer.Instance;
            string email = NewEmail("pages");
            var errors = new Errors();
            ThreadUtils.SetApplicationErrorHandler(errors);
            try
            {
                SyncStatePage shell = null;
                HeadlessUi.Run(() =>
                {
                    AuthorizationPage page;
                    (shell, page) = OpenForm("btnGoToRegistration");
                    F<Switch>(page, "cbxAgreeMain").IsToggled = true;
                    F<Entry>(page, "entrEmailRegister").Text = " " + email.ToUpperInvariant();
                    F<Entry>(page, "entrPasswordRegister").Text = "first secret";
                    F<Entry>(page, "entrRepeatPasswordRegister").Text = "first secret";
                    F<Entry>(page, "entrRepeatPasswordRegister").SendCompleted();
                });

                WaitFor(() => Shown(shell) is ActivateEmailPage);
                Assert.Equal("activation", server.Mails.Last(m => m.To == email).Kind);
                HeadlessUi.Run(() =>
                {
                    var activate = (ActivateEmailPage)Shown(shell);
                    Assert.Contains(email, F<Label>(activate, "lbInfoActivation").Text);
                    F<Button>(activate, "btnContinue").SendClicked();
                });

                WaitFor(() => Shown(shell) is DeviceInfoPage);
                var (state, _, guid) = LocalSettingsStore.LoadSettings();
                Assert.Equal(LogLevel2.Information, state);
                HeadlessUi.Run(() =>
                {
                    var device = (DeviceInfoPage)Shown(shell);
                    Assert.Equal(IconProvider.IMG_CHOICE_LAPTOP, F<Label>(device, "ImgChoice").Text);
                    F<Entry>(device, "entrNameDevice").Text = "   ";
                    F<Button>(device, "btnProfileSave").SendClicked();
                    Assert.Equal(Strings.MANDATORY_FIELD_EMPTY, F<Label>(device, "lbDeviceProfileInfo").Text);
                    Assert.True(F<StackLayout>(device, "slDeviceInfo").IsVisible);

                    F<Entry>(device, "entrNameDevice").Text = " Desk ";
                    F<Button>(device, "btnProfileSave").SendClicked();
                    Assert.Equal("Desk", F<Entry>(device, "entrNameDevice").Text);
                    Assert.False(F<StackLayout>(device, "slDeviceInfo").IsVisible);
                });

                // The sign-in builds the modules, which stop at the file index's first hidden statement; the service
                // still takes the name, and keeping it needs the preferences that could not be built.
                for (int i = 0; i < 600 && !errors.Messages.Any(m => m.Contains("CloudSyncClient.Authenticate")); i++) Thread.Sleep(50);
                Assert.Equal("Desk", server.DeviceName(guid));
                Assert.Contains(errors.Messages, m => m.Contains("SqliteException") && m.Contains("BuildModules"));
                Assert.Contains(errors.Messages, m => m.Contains(nameof(NullReferenceException)) && m.Contains("CloudSyncClient.Authenticate"));
                Assert.Equal(LogLevel2.Information, LocalSettingsStore.LoadSettings().Item1);
            }
            finally
            {
                ThreadUtils.SetApplicationErrorHandler(null);
            }
        }

        [Fact]
        public void Web_sign_up_with_a_provider_goes_on_when_the_browser_reaches_the_return_address_with_a_code()
        {
            var server = StandInServer.Instance;
            string email = NewEmail("web");
            int accounts = server.AccountCount;
            SyncStatePage shell = null;
            WebView browser = null;
            HeadlessUi.Run(() =>
            {
                AuthorizationPage page;
                (shell, page) = OpenForm("btnGoToRegistration");
                F<Button>(page, "btnMicrosoftReg").SendClicked();
                Assert.Null(F<WebView>(page, "webView"));
                F<Switch>(page, "cbxAgreeMain").IsToggled = true;
                F<Button>(page, "btnMicrosoftReg").SendClicked();
                browser = F<WebView>(page, "webView");
                Assert.NotNull(browser);
                Assert.False(F<RegistrationLayout>(page, "registerPanel").IsVisible);
            });

            // The user signs in at the provider, which sends the browser back to the return address.
            string back;
            using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                HttpResponseMessage answer = http.GetAsync(server.Url + "signin/microsoft?login_hint=" + Uri.EscapeDataString(email)).Result;
                Assert.Equal(HttpStatusCode.Found, answer.StatusCode);
                back = answer.Headers.Location.ToString();
            }
            HeadlessUi.Run(() =>
            {
                var source = new UrlWebViewSource { Url = back };
                browser.SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, back));
                browser.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, back, WebNavigationResult.Success));
            });

            WaitFor(() => Shown(shell) is DeviceInfoPage);
            Assert.Equal(accounts + 1, server.AccountCount);
            Assert.Equal(LogLevel2.Information, LocalSettingsStore.LoadSettings().Item1);
        }

        [Fact]
        public void Sign_in_with_a_wrong_password_shows_the_services_error()
        {
            var server = StandInServer.Instance;
            string email = NewEmail("wrong");
            Assert.True(new AccountService().Register(email, "right secret").IsLocked);
            SyncStatePage shell = null;
            AuthorizationPage page = null;
            HeadlessUi.Run(() =>
            {
                (shell, page) = OpenForm("btnGoToAuthorization");
                F<Entry>(page, "entrEmailLogin").Text = email;
                F<Entry>(page, "entrPasswordLogin").Text = "wrong secret";
                F<Button>(page, "btnSignIn").SendClicked();
                Assert.False(F<RegistrationLayout>(page, "providerPanel").IsVisible);
            });

            WaitFor(() => !string.IsNullOrEmpty(F<Label>(page, "lbInfoLogin").Text));
            HeadlessUi.Run(() =>
            {
                Assert.Same(page, Shown(shell));
                Assert.Equal(AppLang.GenericActivationNotAuthorized, F<Label>(page, "lbInfoLogin").Text);
                Assert.True(F<RegistrationLayout>(page, "providerPanel").IsVisible);
                Assert.False(F<Frame>(page, "frmSend").IsVisible);
            });
        }

        [Fact]
        public void A_licence_code_is_refused_and_the_code_page_needs_the_preferences()
        {
            _ = StandInServer.Instance;
            var licence = new LicenseRefresher();
            Assert.True(licence.TryDecodeKey("0123-4567-89AB-CDEF-0123-4567", out int number, out int hash));
            Assert.Equal((0x01234567, unchecked((int)0x89ABCDEF)), (number, hash));
            Assert.False(licence.TryDecodeKey("0123-4567-89AB-CDEF-0123-456G", out _, out _));

            Assert.Equal("licence-refused", licence.ActivateKey("Desk", "0123-4567-89AB-CDEF-0123-4567"));
            licence.ProcessStoredLicense();
            Assert.False(licence.IsLicenseValid());
            Assert.Equal(DownloadPhase.Completed, licence.GetTrialPhase("signature", long.MaxValue));

            // Ctrl+R opens the page, which loads its form, then reads the subscription entered last from the preferences.
            var failure = HeadlessUi.Run(() =>
            {
                HeadlessUi.LayOut(new SyncStatePage(() => { }), 1000, 700);
                return Xunit.Record.Exception(() => CrossplatformApp.OnKeyPressed(SyrinexKeyCode.CTRL_R));
            });
            Assert.IsType<NullReferenceException>(failure);
            Assert.Contains("EnterCodePage..ctor", failure.StackTrace);
        }

        [Fact]
        public void Login_methods_form_checks_its_fields_and_the_list_needs_the_file_index()
        {
            HeadlessUi.Run(() =>
            {
                var page = new LoginMethodPage();
                F<Button>(page, "btnCreateMethod").SendClicked();
                Assert.True(F<Frame>(page, "slNewMethodBtns").IsVisible);
                Assert.True(F<Frame>(page, "frCustomForm").IsVisible);
                F<Button>(page, "btnShowMicrosoft").SendClicked();
                Assert.False(F<Frame>(page, "frCustomForm").IsVisible);
                Assert.True(F<Frame>(page, "frMicrosoftForm").IsVisible);
                F<Button>(page, "btnShowCustom").SendClicked();

                string Create(string email, string password, string repeat)
                {
                    F<Entry>(page, "enrEmail").Text = email;
                    F<Entry>(page, "enrPassword").Text = password;
                    F<Entry>(page, "enrRepeatPassword").Text = repeat;
                    F<Button>(page, "btnCreateCustom").SendClicked();
                    return F<Label>(page, "lbLoginError").Text;
                }
                Assert.Equal(UiResource.FillAllFieldsText, Create("a@mail.example", "secret", ""));
                Assert.Equal(UiResource.InvalidEmailText, Create("a@mail", "secret", "secret"));
                Assert.Equal(UiResource.PasswordsDifferText, Create("a@mail.example", "secret", "Secret"));

                Assert.Throws<NullReferenceException>(() => ((IInitializable)page).Initialize());
            });
        }
    }
}
