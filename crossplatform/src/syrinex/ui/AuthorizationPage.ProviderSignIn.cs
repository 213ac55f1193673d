/*
 * Handles provider sign-in on the authorization grid and resizes the page for its height. A Google
 * sign-in hides the web browser area and shows the loader. It then passes the token to a
 * background thread that calls DeviceAuthService.Connect, and posts the returned Record back to
 * the main thread. There, HandleLoginResponse hides the loader and either opens a DeviceInfoPage
 * or shows a message chosen by the record's Priority. The Apple button resets the form state and
 * starts a web login in a WebView created once and reused, keeping the returned pair in fields.
 */
using Xamarin;
using Xamarin.Essentials;
using Xamarin.Forms;
using syrinex.ui.style;
using syrinex.platform;
using Newtonsoft.Json.Linq;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using syrinex.logger;
using syrinex.util.common;

namespace syrinex.ui
{
    public partial class AuthorizationPage : Grid
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StartGoogleAuth(string token)
        {
            Logger.Info3(Logger.GetLogPrefix(), Module.t<string>(-2087457807) + MethodBase.GetCurrentMethod()
                .Name + Module.ad<string>(-896615396));

            // Hides the web sign-in area and marks an authorization as running. AppleLogin_Clicked
            // clears this same flag.
            WebBrowserModule.IsVisible = false;
            isAuthInProgress = true;

            AuthenticationFlow provider = new AuthenticationFlow();
            provider.RevealContent(MethodBase.GetCurrentMethod().Name, LoaderLayout, LoaderImage, lbGoogleAuthInfo);

            // The token and the isInteractive field become the two arguments of HandleAuthResult,
            // which runs on a background thread so that Connect never runs on the UI thread.
            ThreadUtils.StartBackgroundThread<string, bool>(Module.v<string>(1016146565),
                new Action<string, bool>(HandleAuthResult), token, isInteractive);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleAuthResult(string email, bool status)
        {
            string logPrefix = Logger.GetLogPrefix();

            Logger.Info3(logPrefix, Module.w<string>(-323861539) + MethodBase.GetCurrentMethod()
                .Name + Module.r<string>(-1327240431));

            DeviceAuthService service = new DeviceAuthService();

            Logger.Info3(logPrefix, Module.v<string>(723272232) + MethodBase.GetCurrentMethod()
                .Name + Module.ab<string>(-114265189));

            // Connect returns the Record synchronously, so this background thread waits here until
            // it has the outcome that drives the UI.
            Record dto = service.Connect(email, status);

            Logger.Info3(logPrefix, String.Format(global::Module.aa<string>(1563259213),
                MethodBase.GetCurrentMethod().Name, dto));

            // Controls may only be touched on the main thread, so the Record is captured in the
            // closure and handled there.
            Device.BeginInvokeOnMainThread(() => HandleLoginResponse(dto));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleLoginResponse(Record dto)
        {
            // The loader is stopped and hidden for every outcome, before any branch below runs.
            LoaderImage.CancelAnimations();
            LoaderLayout.IsVisible = false;

            // When IsVisible is set, the device info page replaces the current view and none of
            // the message handling below runs.
            if (dto.IsVisible)
            {
                View deviceInfoPage = new DeviceInfoPage(true);

                SyncStatePage.Current.ShowView(deviceInfoPage, false);
                return;
            }

            // Every other outcome keeps the sign-in screen. Each listed Priority shows its own
            // message with dto.Label and a distinct ViewMode, and any Priority not listed falls
            // through to CloseLoginMenuWhenErrors2.
            SyncStatePage.Current.Show();

            switch (dto.Priority)
            {
                case MenuCommand.Delete:
                {
                    ShowAuthResult(Module.ad<string>(1054334583) + dto.Label + Module.aa<string>(145073912), false, ViewMode.Icons, dto.Label);
                    break;
                }
                case MenuCommand.Redo:
                {
                    ShowAuthResult(Module.r<string>(-1789693884) + dto.Label + Module.v<string>(-739026870), false, ViewMode.Thumbnails, dto.Label);
                    break;
                }
                case MenuCommand.Paste:
                {
                    ShowAuthResult(Module.ad<string>(-1437451707) + dto.Label + Module.ad<string>(-1453608280), false, ViewMode.Details, dto.Label);
                    break;
                }
                case MenuCommand.Cut:
                {
                    ShowAuthResult(Module.z<string>(-1659461618) + dto.Label + Module.ad<string>(-142203912), false, ViewMode.Tiles, dto.Label);
                    break;
                }
                case MenuCommand.Properties:
                {
                    // Only this case fills the temporary user label and passes true to
                    // ShowAuthResult. It uses ViewMode.Tiles, the same mode as Cut.
                    lbTempUserGuid.Text = dto.ThirdNote;

                    ShowAuthResult(Module.ae<string>(-1829002617), true, ViewMode.Tiles, dto.Label);

                    break;
                }
                default:
                {
                    // Any other Priority, including values added to MenuCommand later, ends here
                    // with five record fields passed on.
                    CloseLoginMenuWhenErrors2(dto.IsEnabled, dto.Title, dto.Priority, dto.FirstNote, dto.SecondNote);
                    break;
                }
            }
        }

        private void AppleLogin_Clicked(object sender, EventArgs e)
        {
            // Resets the form before each new attempt. It hides the send frame, clears the
            // temporary user label, returns lastMessageKind to Tiles and clears the in-progress
            // flag.
            frmSend.IsVisible = false;
            lbTempUserGuid.Text = "";
            lastMessageKind = ViewMode.Tiles;
            providerPanel.IsVisible = false;
            isAuthInProgress = false;

            // The WebView is built once and kept in a field. The navigation handlers are attached
            // only here, so repeated clicks don't subscribe them again.
            if (null == webView)
            {
                webView = new WebView();

                webView.VerticalOptions = LayoutOptions.FillAndExpand;
                webView.HorizontalOptions = LayoutOptions.FillAndExpand;

                webView.Navigating += Wb_Navigate_Start;
                webView.Navigated += Wb_Navigate_End;

                WebBrowserModule.VerticalOptions = LayoutOptions.FillAndExpand;
                WebBrowserModule.HorizontalOptions = LayoutOptions.FillAndExpand;
                WebBrowserModule.Children.Add(webView);
            }

            // The effect is added only when the view has none, so clicking several times does not
            // stack copies.
            if (webView.Effects.Count == 0)
            {            
                EffectRoute effect = new EffectRoute();
                webView.Effects.Add(effect);
            }

            (string, string) login = new AuthenticationFlow().BeginFallbackLogin(webView, WebBrowserModule, LoaderLayout, LoaderImage);

            // The first item of the returned pair goes to tempUserGuid and the second to
            // returnUrlPrefix. Both are overwritten on every click.
            tempUserGuid = login.Item1;
            returnUrlPrefix = login.Item2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Negative sizes are ignored and leave lastWidth and lastHeight untouched.
            if (width < 0 || height < 0)
            {
                return;
            }

            // Layout work is repeated only when the size changes. For example, two calls with 360
            // by 640 update everything on the first call and do nothing on the second.
            if ((lastWidth != width) || (lastHeight != height))
            {
                lastWidth = width;
                lastHeight = height;

                if (PlatformSupport.CurrentPlatformKind == PlatformKind.ANDROID)
                {
                    // This reads the button's font size before this pass sets it further down. The
                    // text is therefore chosen from the size set by the previous layout change, or
                    // from the initial size on the first pass.
                    if (btnSignUp.FontSize <= 14)
                    {
                        btnSignUp.Text = global::Module.r<string>(-876726393);
                    }
                    else
                    {
                        btnSignUp.Text = global::Module.ae<string>(1310550283);
                    }
                }

                // The threshold is strict. A height of 499 gets the compact layout, while 500
                // takes the regular branch.
                if (height < 500)
                {

                    lbInfoRegister.FontSize = FontSizes.ScaledSize12;
                    lbInfoLogin.FontSize = FontSizes.ScaledSize12;
                    lbForSwitch.FontSize = FontSizes.ScaledSize12;
                    // A short screen lays the switch panel out horizontally to save vertical
                    // space. The regular branch stacks it vertically.
                    switchPanel.Orientation = StackOrientation.Horizontal;
                    entrEmailRegister.FontSize = FontSizes.ScaledSize16;
                    entrPasswordRegister.FontSize = FontSizes.ScaledSize16;
                    entrRepeatPasswordRegister.FontSize = FontSizes.ScaledSize16;
                    entrEmailLogin.FontSize = FontSizes.ScaledSize18;
                    entrPasswordLogin.FontSize = FontSizes.ScaledSize18;
                    btnSignUp.FontSize = FontSizes.ScaledSize16;
                    btnSignIn.FontSize = FontSizes.ScaledSize16;
                    btnAuthorize.FontSize = FontSizes.ScaledSize12;
                    btnForgot.FontSize = FontSizes.ScaledSize12;
                    btnRegister.FontSize = FontSizes.ScaledSize12;
                    // The compact layout uses a literal padding of 4 on all six provider buttons.
                    // The regular layout uses DefaultStyles.CompactPadding.
                    btnAppleReg.Padding = 4;
                    btnGoogleReg.Padding = 4;
                    btnMicrosoftReg.Padding = 4;
                    btnAppleAuth.Padding = 4;
                    btnGoogleAuth.Padding = 4;
                    btnMicrosoftAuth.Padding = 4;
                }
                else
                {
                    lbInfoRegister.FontSize = FontSizes.ScaledSize16;
                    lbInfoLogin.FontSize = FontSizes.ScaledSize16;
                    lbForSwitch.FontSize = FontSizes.ScaledSize14;
                    switchPanel.Orientation = StackOrientation.Vertical;
                    entrEmailRegister.FontSize = FontSizes.ScaledSize28;
                    entrPasswordRegister.FontSize = FontSizes.ScaledSize28;
                    entrRepeatPasswordRegister.FontSize = FontSizes.ScaledSize28;
                    entrEmailLogin.FontSize = FontSizes.ScaledSize28;
                    entrPasswordLogin.FontSize = FontSizes.ScaledSize28;
                    btnSignUp.FontSize = FontSizes.ScaledSize28;
                    btnSignIn.FontSize = FontSizes.ScaledSize28;
                    btnAuthorize.FontSize = FontSizes.ScaledSize14;
                    btnForgot.FontSize = FontSizes.ScaledSize16;
                    btnRegister.FontSize = FontSizes.ScaledSize14;
                    btnAppleReg.Padding = DefaultStyles.CompactPadding;
                    btnGoogleReg.Padding = DefaultStyles.CompactPadding;
                    btnMicrosoftReg.Padding = DefaultStyles.CompactPadding;
                    btnAppleAuth.Padding = DefaultStyles.CompactPadding;
                    btnGoogleAuth.Padding = DefaultStyles.CompactPadding;
                    btnMicrosoftAuth.Padding = DefaultStyles.CompactPadding;
                }
            }
        }
    }
}
