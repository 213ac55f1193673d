/*
 * Builds the authorization screen in code and hangs it on this Grid: one label sits directly in
 * the grid, and a vertical StackLayout (slMain) stacks a loader image, an empty web-browser
 * container, a temporary label, a registration panel, a login panel and a password-reset panel, in
 * that order. Each button and entry is wired to a handler method of the partial class, and the
 * switch and all buttons share one focus/unfocus handler pair. Only layout, colors, fonts and
 * event wiring are set here; no button captions or entry placeholders are assigned, and labels
 * start with empty or unset text. Nothing is hidden here, so every panel is in the tree once the
 * method returns.
 */
using Xamarin.Forms;
using syrinex.ui.style;

namespace syrinex.ui
{
    public partial class AuthorizationPage : Grid
    {
        /// <summary>
        /// Creates every control the other handlers refer to through fields, so those fields stay
        /// null until this method has run.
        /// </summary>
        private void BuildView()
        {
            // Accent fill for the three primary action buttons (sign up, sign in, send reset); RGB
            // components are 0–255 integers.
            var accentColor = Color.FromRgb(244, 187, 59);
            // Shared placeholder tint for all six entries across the three panels.
            var placeholderColor = Color.FromRgb(136, 136, 136);

            // Attaches the shared frm_Focused/frm_Unfocused pair to one element. It is used for
            // the switch and for every button, but not for the entries, which get a Completed
            // handler instead.
            void HookFocus(VisualElement element)
            {
                element.Focused += frm_Focused;
                element.Unfocused += frm_Unfocused;
            }

            // Points the AuthorizationContent property at this Grid itself rather than at a child
            // layout.
            AuthorizationContent = this;

            lbGoogleAuthInfo = new Label
            {
                Margin = new Thickness(10),
                VerticalOptions = LayoutOptions.Center
            };
            // Column 0 is already a Grid child's default, and no row or column definitions are
            // created in this method.
            Grid.SetColumn(lbGoogleAuthInfo, 0);
            Children.Add(lbGoogleAuthInfo);

            // Root stack for all panels; the order of the Children.Add calls below is the
            // top-to-bottom order on screen.
            slMain = new StackLayout
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };

            // Horizontal, fill-and-expand row so the loader frame inside can center itself in both
            // directions.
            LoaderLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Fixed 206×206 frame with zero padding so the image fills it exactly; with the
            // 10-unit margin on each side its footprint is 206 + 10 + 10 = 226 units per side.
            frLoader = new Frame
            {
                WidthRequest = 206,
                HeightRequest = 206,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                MinimumWidthRequest = 206,
                MinimumHeightRequest = 206,
                Margin = new Thickness(10),
                Padding = new Thickness(0),
                HasShadow = false,
                BackgroundColor = Color.Transparent
            };
            // Image size matches the frame's request and minimum, so the frame does not resize
            // around it.
            LoaderImage = new Image
            {
                WidthRequest = 206,
                HeightRequest = 206,
                MinimumWidthRequest = 206,
                MinimumHeightRequest = 206
            };
            frLoader.Content = LoaderImage;
            LoaderLayout.Children.Add(frLoader);
            slMain.Children.Add(LoaderLayout);

            // Empty container placed between the loader and the temporary label; nothing is added
            // to it here.
            WebBrowserModule = new StackLayout();
            slMain.Children.Add(WebBrowserModule);

            lbTempUserGuid = new Label();
            slMain.Children.Add(lbTempUserGuid);

            // Registration panel
            registerPanel = new RegistrationLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            // Both panels use the RegistrationLayout type; this one gets true for
            // IsRegistrationProperty and the login panel below gets false, which is the only
            // setting that differs between them here.
            registerPanel.SetValue(RegistrationLayout.IsRegistrationProperty, true);

            // Starts as an empty string; any text later placed here shows in red and wraps instead
            // of being cut off.
            lbInfoRegister = new Label
            {
                Text = "",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Red,
                FontSize = FontSizes.ScaledSize16,
                LineBreakMode = LineBreakMode.WordWrap
            };
            registerPanel.Children.Add(lbInfoRegister);

            entrEmailRegister = new Entry
            {
                Margin = new Thickness(0),
                BackgroundColor = Color.Transparent,
                Text = "",
                PlaceholderColor = placeholderColor,
                FontSize = FontSizes.ScaledSize28
            };
            // Completed fires when the user presses return in the entry; all three registration
            // entries route to the same OnRegEnterPressed handler, so the handler cannot tell
            // which field was finished.
            entrEmailRegister.Completed += OnRegEnterPressed;
            registerPanel.Children.Add(entrEmailRegister);

            // IsPassword masks the typed characters; the repeat entry below is set up the same
            // way.
            entrPasswordRegister = new Entry
            {
                Margin = new Thickness(0),
                BackgroundColor = Color.Transparent,
                Text = "",
                IsPassword = true,
                PlaceholderColor = placeholderColor,
                FontSize = FontSizes.ScaledSize28
            };
            entrPasswordRegister.Completed += OnRegEnterPressed;
            registerPanel.Children.Add(entrPasswordRegister);

            entrRepeatPasswordRegister = new Entry
            {
                Margin = new Thickness(0),
                BackgroundColor = Color.Transparent,
                Text = "",
                IsPassword = true,
                PlaceholderColor = placeholderColor,
                FontSize = FontSizes.ScaledSize28
            };
            entrRepeatPasswordRegister.Completed += OnRegEnterPressed;
            registerPanel.Children.Add(entrRepeatPasswordRegister);

            // Vertical strip holding the agree label above the agree switch, with 5 units of
            // bottom padding before the sign-up button.
            switchPanel = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 5),
                Margin = new Thickness(0),
                BackgroundColor = Color.Transparent
            };
            // A single tap anywhere on the strip, label area included, raises IAgreePanel_Tapped,
            // separately from the switch's own toggle.
            var agreeTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            agreeTap.Tapped += IAgreePanel_Tapped;
            switchPanel.GestureRecognizers.Add(agreeTap);

            lbForSwitch = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                FontSize = FontSizes.ScaledSize14,
                VerticalOptions = LayoutOptions.Center
            };
            switchPanel.Children.Add(lbForSwitch);

            frmAgree = new Frame
            {
                BorderColor = Color.Transparent,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                HasShadow = false,
                HorizontalOptions = LayoutOptions.Center
            };
            // Starts untoggled, so the agreement begins unaccepted each time the view is built.
            cbxAgreeMain = new Switch
            {
                IsToggled = false,
                Margin = new Thickness(3),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            HookFocus(cbxAgreeMain);
            frmAgree.Content = cbxAgreeMain;
            switchPanel.Children.Add(frmAgree);
            registerPanel.Children.Add(switchPanel);

            // Borderless, shadowless, zero-padding frame; the other buttons below are wrapped the
            // same way, each frame holding exactly one button as its Content.
            frmBtnReg = new Frame
            {
                BorderColor = Color.Transparent,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                HasShadow = false
            };
            // Primary registration button: accent fill, white text, radius 3; clicking runs
            // CustomRegister_Clicked.
            btnSignUp = new Button
            {
                Padding = DefaultStyles.CompactPadding,
                Margin = new Thickness(1),
                BackgroundColor = accentColor,
                TextColor = Color.White,
                FontSize = FontSizes.ScaledSize28,
                CornerRadius = 3
            };
            HookFocus(btnSignUp);
            btnSignUp.Clicked += CustomRegister_Clicked;
            frmBtnReg.Content = btnSignUp;
            registerPanel.Children.Add(frmBtnReg);

            // Separator label between the email sign-up button and the three provider buttons.
            lbRegOr = new Label
            {
                FontSize = FontSizes.ScaledSize14,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            registerPanel.Children.Add(lbRegOr);

            // The provider frames take border color and shadow from DefaultStyles instead of fixed
            // values, so changing those shared values changes all six provider frames on both
            // panels at once.
            frmBtnAppReg = new Frame
            {
                BorderColor = DefaultStyles.TransparentColor,
                Padding = new Thickness(0),
                HasShadow = DefaultStyles.ShowHeader
            };
            // Only margin and padding are set on the provider buttons; their colors, fonts and
            // captions come from the platform defaults or from code elsewhere.
            btnAppleReg = new Button
            {
                Margin = new Thickness(1),
                Padding = DefaultStyles.CompactPadding
            };
            HookFocus(btnAppleReg);
            btnAppleReg.Clicked += AppleRegister_Clicked;
            frmBtnAppReg.Content = btnAppleReg;
            registerPanel.Children.Add(frmBtnAppReg);

            frmBtnGlReg = new Frame
            {
                BorderColor = DefaultStyles.TransparentColor,
                Padding = new Thickness(0),
                HasShadow = DefaultStyles.ShowHeader
            };
            btnGoogleReg = new Button
            {
                Margin = new Thickness(1),
                Padding = DefaultStyles.CompactPadding
            };
            HookFocus(btnGoogleReg);
            btnGoogleReg.Clicked += GoogleRegister_Clicked;
            frmBtnGlReg.Content = btnGoogleReg;
            registerPanel.Children.Add(frmBtnGlReg);

            frmBtnMcftReg = new Frame
            {
                BorderColor = DefaultStyles.TransparentColor,
                Padding = new Thickness(0),
                HasShadow = DefaultStyles.ShowHeader
            };
            btnMicrosoftReg = new Button
            {
                Margin = new Thickness(1),
                Padding = DefaultStyles.CompactPadding
            };
            HookFocus(btnMicrosoftReg);
            btnMicrosoftReg.Clicked += MicrosoftRegister_Clicked;
            frmBtnMcftReg.Content = btnMicrosoftReg;
            registerPanel.Children.Add(frmBtnMcftReg);

            frmBtnToAuth = new Frame
            {
                BorderColor = Color.Transparent,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                HasShadow = false
            };
            // White on white, set smaller than the primary buttons; clicking runs
            // AuthorizeBtn_Clicked, the same handler the reset panel's close button uses.
            btnAuthorize = new Button
            {
                FontSize = FontSizes.ScaledSize14,
                Padding = DefaultStyles.CompactPadding,
                Margin = new Thickness(1),
                BackgroundColor = Color.White,
                BorderColor = Color.White
            };
            HookFocus(btnAuthorize);
            btnAuthorize.Clicked += AuthorizeBtn_Clicked;
            frmBtnToAuth.Content = btnAuthorize;
            registerPanel.Children.Add(frmBtnToAuth);
            // The registration panel goes into slMain before the login panel, so it sits above it
            // whenever both are visible.
            slMain.Children.Add(registerPanel);

            // Login panel
            providerPanel = new RegistrationLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            // False here marks the login variant of the shared RegistrationLayout type.
            providerPanel.SetValue(RegistrationLayout.IsRegistrationProperty, false);

            lbInfoLogin = new Label
            {
                Text = "",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Red,
                FontSize = FontSizes.ScaledSize16,
                LineBreakMode = LineBreakMode.WordWrap
            };
            providerPanel.Children.Add(lbInfoLogin);

            // Both login entries route return-key presses to OnAuthEnterPressed.
            entrEmailLogin = new Entry
            {
                Margin = new Thickness(0),
                BackgroundColor = Color.Transparent,
                Text = "",
                PlaceholderColor = placeholderColor,
                FontSize = FontSizes.ScaledSize28
            };
            entrEmailLogin.Completed += OnAuthEnterPressed;
            providerPanel.Children.Add(entrEmailLogin);

            entrPasswordLogin = new Entry
            {
                Margin = new Thickness(0),
                BackgroundColor = Color.Transparent,
                Text = "",
                IsPassword = true,
                PlaceholderColor = placeholderColor,
                FontSize = FontSizes.ScaledSize28
            };
            entrPasswordLogin.Completed += OnAuthEnterPressed;
            providerPanel.Children.Add(entrPasswordLogin);

            frmForgot = new Frame
            {
                BorderColor = Color.Transparent,
                Padding = new Thickness(0),
                HasShadow = false
            };
            // Opens the password-reset flow through ForgotPassword_Clicked; it sits between the
            // password entry and the sign-in button.
            btnForgot = new Button
            {
                Padding = DefaultStyles.CompactPadding,
                Margin = new Thickness(1),
                BorderColor = Color.White,
                FontSize = FontSizes.ScaledSize16
            };
            HookFocus(btnForgot);
            btnForgot.Clicked += ForgotPassword_Clicked;
            frmForgot.Content = btnForgot;
            providerPanel.Children.Add(frmForgot);

            frmSignIn = new Frame
            {
                BorderColor = Color.Transparent,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                HasShadow = false
            };
            // Sign-in button mirrors the sign-up button's look (accent fill, white text, radius 3)
            // and runs CustomLogin_Clicked.
            btnSignIn = new Button
            {
                Padding = DefaultStyles.CompactPadding,
                Margin = new Thickness(1),
                BackgroundColor = accentColor,
                TextColor = Color.White,
                FontSize = FontSizes.ScaledSize28,
                CornerRadius = 3
            };
            HookFocus(btnSignIn);
            btnSignIn.Clicked += CustomLogin_Clicked;
            frmSignIn.Content = btnSignIn;
            providerPanel.Children.Add(frmSignIn);

            frmSend = new Frame
            {
                BorderColor = Color.Transparent,
                Padding = new Thickness(0),
                HasShadow = false
            };
            // Extra button placed after sign-in that runs SendLinkBtn_Clicked; it has its own
            // frame with the same zero padding.
            btnSendLink = new Button
            {
                Padding = DefaultStyles.CompactPadding,
                Margin = new Thickness(1),
                FontSize = FontSizes.ScaledSize18
            };
            HookFocus(btnSendLink);
            btnSendLink.Clicked += SendLinkBtn_Clicked;
            frmSend.Content = btnSendLink;
            providerPanel.Children.Add(frmSend);

            // Separator between the email login controls and the provider buttons, matching
            // lbRegOr on the registration panel.
            lbAuthOr = new Label
            {
                FontSize = FontSizes.ScaledSize14,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            providerPanel.Children.Add(lbAuthOr);

            frmAppleAuth = new Frame
            {
                BorderColor = DefaultStyles.TransparentColor,
                Padding = new Thickness(0),
                HasShadow = DefaultStyles.ShowHeader
            };
            // The three login provider buttons repeat the registration ones but call the
            // *Login_Clicked handlers instead of *Register_Clicked.
            btnAppleAuth = new Button
            {
                Margin = new Thickness(1),
                Padding = DefaultStyles.CompactPadding
            };
            HookFocus(btnAppleAuth);
            btnAppleAuth.Clicked += AppleLogin_Clicked;
            frmAppleAuth.Content = btnAppleAuth;
            providerPanel.Children.Add(frmAppleAuth);

            frmGoogleAuth = new Frame
            {
                BorderColor = DefaultStyles.TransparentColor,
                Padding = new Thickness(0),
                HasShadow = DefaultStyles.ShowHeader
            };
            btnGoogleAuth = new Button
            {
                Margin = new Thickness(1),
                Padding = DefaultStyles.CompactPadding
            };
            HookFocus(btnGoogleAuth);
            btnGoogleAuth.Clicked += GoogleLogin_Clicked;
            frmGoogleAuth.Content = btnGoogleAuth;
            providerPanel.Children.Add(frmGoogleAuth);

            frmMicrosoftAuth = new Frame
            {
                BorderColor = DefaultStyles.TransparentColor,
                Padding = new Thickness(0),
                HasShadow = DefaultStyles.ShowHeader
            };
            btnMicrosoftAuth = new Button
            {
                Margin = new Thickness(1),
                Padding = DefaultStyles.CompactPadding
            };
            HookFocus(btnMicrosoftAuth);
            btnMicrosoftAuth.Clicked += MicrosoftLogin_Clicked;
            frmMicrosoftAuth.Content = btnMicrosoftAuth;
            providerPanel.Children.Add(frmMicrosoftAuth);

            frmRegister = new Frame
            {
                BorderColor = Color.Transparent,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                HasShadow = false
            };
            // Last control on the login panel; runs RegisterBtn_Clicked.
            btnRegister = new Button
            {
                Padding = DefaultStyles.CompactPadding,
                Margin = new Thickness(1),
                BorderColor = Color.White,
                FontSize = FontSizes.ScaledSize14
            };
            HookFocus(btnRegister);
            btnRegister.Clicked += RegisterBtn_Clicked;
            frmRegister.Content = btnRegister;
            providerPanel.Children.Add(frmRegister);
            slMain.Children.Add(providerPanel);

            // Password reset panel
            ForgotMenuPage = new FlexLayout
            {
                Margin = DefaultStyles.LargePadding,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Heading label, larger than the info label, wrapped so long text does not overflow
            // the row.
            lbForgot = new Label
            {
                FontSize = FontSizes.ScaledSize22,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                LineBreakMode = LineBreakMode.WordWrap
            };
            ForgotMenuPage.Children.Add(lbForgot);

            // Error/info line for the reset flow, starting empty and shown in red like the other
            // panels' info labels.
            lbInfoForgot = new Label
            {
                Text = "",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.Red,
                FontSize = FontSizes.ScaledSize18
            };
            ForgotMenuPage.Children.Add(lbInfoForgot);

            // Return in this entry runs OnForgotEnterPressed; it expands horizontally to take the
            // spare width in the row.
            entrEmailForgot = new Entry
            {
                Margin = DefaultStyles.SmallPadding,
                Text = "",
                BackgroundColor = Color.Transparent,
                PlaceholderColor = placeholderColor,
                FontSize = FontSizes.ScaledSize28,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            entrEmailForgot.Completed += OnForgotEnterPressed;
            ForgotMenuPage.Children.Add(entrEmailForgot);

            frmForgotSend = new Frame
            {
                BorderColor = Color.Transparent,
                Padding = new Thickness(0),
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Uses DefaultStyles.LargeFontSize rather than a FontSizes value, unlike the other
            // primary buttons.
            btnForgotSend = new Button
            {
                Margin = DefaultStyles.SmallPadding,
                BackgroundColor = accentColor,
                TextColor = Color.White,
                FontSize = DefaultStyles.LargeFontSize
            };
            HookFocus(btnForgotSend);
            btnForgotSend.Clicked += SendReset_Clicked;
            frmForgotSend.Content = btnForgotSend;
            ForgotMenuPage.Children.Add(frmForgotSend);

            frmCloseForgot = new Frame
            {
                BorderColor = Color.Transparent,
                Padding = new Thickness(0),
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            btnCloseForgot = new Button
            {
                Margin = DefaultStyles.SmallPadding,
                BorderColor = Color.White,
                FontSize = FontSizes.ScaledSize14
            };
            HookFocus(btnCloseForgot);
            // Reuses AuthorizeBtn_Clicked, so leaving the reset panel goes through the same
            // handler as the registration panel's switch-to-login button.
            btnCloseForgot.Clicked += AuthorizeBtn_Clicked;
            frmCloseForgot.Content = btnCloseForgot;
            ForgotMenuPage.Children.Add(frmCloseForgot);
            slMain.Children.Add(ForgotMenuPage);

            // slMain is added after the info label and lands in the same cell (row 0, column 0),
            // so it is drawn over that label where they overlap.
            Children.Add(slMain);
        }
    }
}
