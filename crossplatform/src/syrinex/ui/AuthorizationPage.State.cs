using Xamarin.Forms;

namespace syrinex.ui
{
    public partial class AuthorizationPage : Grid
    {
        /// <summary>
        /// Static, so these values are shared by every AuthorizationPage instance for the life of
        /// the process.
        /// </summary>
        private static ViewMode lastMessageKind = ViewMode.Icons;
        private static string returnUrlPrefix = AppConstants2.SignInReturnUrl;
        private static bool isAuthInProgress = false;

        // The views BuildView makes.
        private Grid AuthorizationContent;
        private Label lbGoogleAuthInfo, lbTempUserGuid, lbInfoRegister, lbForSwitch, lbRegOr, lbInfoLogin, lbAuthOr, lbForgot, lbInfoForgot;
        private StackLayout slMain, LoaderLayout, WebBrowserModule, switchPanel;
        private Frame frLoader, frmAgree, frmBtnReg, frmBtnAppReg, frmBtnGlReg, frmBtnMcftReg, frmBtnToAuth, frmForgot, frmSignIn, frmSend,
            frmAppleAuth, frmGoogleAuth, frmMicrosoftAuth, frmRegister, frmForgotSend, frmCloseForgot;
        private Image LoaderImage;
        private RegistrationLayout registerPanel, providerPanel;
        private Entry entrEmailRegister, entrPasswordRegister, entrRepeatPasswordRegister, entrEmailLogin, entrPasswordLogin, entrEmailForgot;
        private Switch cbxAgreeMain;
        private Button btnSignUp, btnAppleReg, btnGoogleReg, btnMicrosoftReg, btnAuthorize, btnForgot, btnSignIn, btnSendLink, btnAppleAuth,
            btnGoogleAuth, btnMicrosoftAuth, btnRegister, btnForgotSend, btnCloseForgot;
        private FlexLayout ForgotMenuPage;

        // The web sign-in's browser (made on first use) and what the sign-in flows hand back.
        private WebView webView;
        private string tempUserGuid, codeVerifier, authState;
        private string pendingEmail;
        /// <summary>True while the register form is the one shown, false for the sign-in form.</summary>
        private bool isInteractive;
        private double lastWidth, lastHeight;

        /// <summary>Opens the register form (true) or the sign-in form (false).</summary>
        public AuthorizationPage(bool isRegister)
        {
            BuildView();
            ResetFormView(isRegister);
            isInteractive = isRegister;
        }
    }
}
