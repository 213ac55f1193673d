/*
 * Starts a browser-based sign-in and hands the resulting code back to the caller, choosing the
 * route by platform. On iOS, StartAuthentication loads the authorize URL into an embedded WebView.
 * On UWP it opens a browser tab and polls a service on a background thread. On Android and all
 * other platforms it starts a LocalHttpServer, whose HandleRedirect receives the code.
 * BuildAuthorizationRequest creates the PKCE verifier/challenge pair and the URL, and the caller
 * must keep the returned verifier to redeem the code. Callbacks reach the UI thread through
 * Device.BeginInvokeOnMainThread, and on Android the AppOnResume hook is removed by whichever of
 * OnAppResume or ResumeCallback runs first.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using syrinex.logger;
using syrinex.platform;
using syrinex.ui.helper;
using syrinex.util.common;
using Xamarin.Forms;

internal class AuthenticationFlow
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal (string codeVerifier, string codeChallenge, string scope, string redirectTarget) StartAuthentication(Action<string> onPolledCode, Action<string> onRedirectCode, WebView webView, StackLayout introLayout, StackLayout browserLayout, global::Xamarin.Forms.Image loadingImage, Label hintLabel = null)
	{
		// A fresh random token from 32u per sign-in; every branch appends it to a
		// platform-specific prefix to form the request state.
		string state = PkceUtils.GenerateRandomToken(32u);
		string authorizeUrl = null;
		string redirectTarget = null;
		string codeVerifier = null;
		string codeChallenge = null;
		string scope = null;
		// redirectTarget stays null on UWP, because the code arrives through onPolledCode rather
		// than a redirect.
		if (PlatformSupport.CurrentPlatformKind == PlatformKind.IOS)
		{
			redirectTarget = AppConstants2.SignInReturnUrl;
			string requestState = Module.u<string>(-1353280751) + state;
			(string, string, string, string) request = BuildAuthorizationRequest(requestState);
			codeVerifier = request.Item1;
			codeChallenge = request.Item2;
			scope = request.Item3;
			authorizeUrl = request.Item4;
			ShowLoginPage(authorizeUrl, webView, introLayout, browserLayout, loadingImage, hintLabel);
		}
		else if (PlatformSupport.CurrentPlatformKind == PlatformKind.UWP)
		{
			string requestState = Module.ad<string>(-151415361) + state;
			(string, string, string, string) request = BuildAuthorizationRequest(requestState);
			codeVerifier = request.Item1;
			codeChallenge = request.Item2;
			scope = request.Item3;
			authorizeUrl = request.Item4;
			PlatformSupport.OpenBrowserTab(authorizeUrl);
			// The poller gets the bare token without its prefix, and onPolledCode is later invoked
			// on the main thread with whatever the polling produced.
			ThreadUtils.StartBackgroundThread(Module.q<string>(-1118854027), new Action<string, Action<string>>(PollForCode), state, onPolledCode);
		}
		else if (PlatformSupport.CurrentPlatformKind == PlatformKind.ANDROID)
		{
			// The listener's port goes into both redirectTarget and the request state, so the
			// browser's redirect reaches this server and HandleRedirect forwards the code to
			// onRedirectCode.
			LocalHttpServer server = new LocalHttpServer(HandleRedirect, onRedirectCode);
			int port = server.Port;
			redirectTarget = Module.ac<string>(-1381230866) + port.ToString(Module.q<string>(-1177323639)) + Module.t<string>(1043613902);
			string requestState = Module.w<string>(-728195962) + port.ToString(Module.ad<string>(-1902814739)) + Module.ae<string>(1972418928) + state;
			(string verifier, string challenge, string requestScope, string url) = BuildAuthorizationRequest(requestState);
			codeVerifier = verifier;
			codeChallenge = challenge;
			scope = requestScope;
			authorizeUrl = url;
			// Subscribes before the tab opens, so that returning to the app without a redirect
			// shows the sync page; a redirect that does arrive removes this handler in
			// ResumeCallback.
			CrossplatformApp.AppOnResume += new EventHandler<EventArgs>(OnAppResume);
			PlatformSupport.OpenBrowserTab(authorizeUrl);
		}
		else
		{
			// Same as Android except that no resume hook is registered.
			LocalHttpServer server = new LocalHttpServer(HandleRedirect, onRedirectCode);
			int port = server.Port;
			redirectTarget = Module.ae<string>(-745693703) + port.ToString(Module.u<string>(1950766889)) + Module.ab<string>(-1222062052);
			string requestState = Module.ae<string>(-947450993) + port.ToString(Module.q<string>(-1177323639)) + Module.v<string>(-587430826) + state;
			(string verifier, string challenge, string requestScope, string url) = BuildAuthorizationRequest(requestState);
			codeVerifier = verifier;
			codeChallenge = challenge;
			scope = requestScope;
			authorizeUrl = url;
			PlatformSupport.OpenBrowserTab(authorizeUrl);
		}
		Logger.Info3(Logger.GetLogPrefix(), Module.r<string>(-1137202204));
		// The caller needs codeVerifier later to redeem the code, since only the challenge went
		// into the URL.
		return (codeVerifier, codeChallenge, scope, redirectTarget);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal (string clientId, string returnUrl) BeginLoginFlow(WebView webView, StackLayout introLayout, StackLayout browserLayout, global::Xamarin.Forms.Image loadingImage)
	{
		// Unlike StartAuthentication, this creates no verifier or challenge and always uses the
		// embedded WebView.
		string state = Module.ae<string>(61335457) + PkceUtils.GenerateRandomToken(32u);
		string returnUrl = AppConstants2.SignInReturnUrl;
		string clientId = Module.w<string>(-1984771690);
		string loginUrl = string.Format(Module.v<string>(-1318938773), new object[]
		{
			Module.ac<string>(1785490069),
			Module.w<string>(1440637356),
			clientId,
			Module.v<string>(-864150641),
			state
		});
		ShowLoginPage(loginUrl, webView, introLayout, browserLayout, loadingImage, null);
		return (clientId, returnUrl);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal (string clientId, string returnUrl) BeginFallbackLogin(WebView webView, StackLayout introLayout, StackLayout browserLayout, global::Xamarin.Forms.Image loadingImage)
	{
		string state = Module.t<string>(-912744468) + PkceUtils.GenerateRandomToken(32u);
		string returnUrl = AppConstants2.SignInReturnUrl;
		string clientId = Module.ac<string>(1295192128);
		// The format arguments put state before clientId, the reverse of BeginLoginFlow, so this
		// format string's placeholders must follow this order.
		string loginUrl = string.Format(Module.ab<string>(176970335), new object[]
		{
			Module.ab<string>(-529181639),
			Module.t<string>(954346226),
			state,
			clientId
		});
		ShowLoginPage(loginUrl, webView, introLayout, browserLayout, loadingImage, null);
		return (clientId, returnUrl);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal (string codeVerifier, string codeChallenge, string scope, string authorizeUrl) BuildAuthorizationRequest(string state)
	{
		// The challenge is the URL-safe Base64 of PkceUtils.HashAscii applied to the verifier, so
		// the server can check the verifier later against the challenge it saw.
		string codeVerifier = PkceUtils.GenerateRandomToken(32u);
		string codeChallenge = PkceUtils.ToUrlSafeBase64(PkceUtils.HashAscii(codeVerifier));
		string scope = Module.q<string>(1126348911);
		// Seven arguments fill the format string positionally; of them, only scope is escaped
		// here.
		string authorizeUrl = string.Format(Module.v<string>(-505986504), new object[]
		{
			Module.aa<string>(673838373),
			Module.ac<string>(-1938792636),
			Uri.EscapeDataString(scope),
			Module.q<string>(411101408),
			state,
			codeChallenge,
			Module.ae<string>(-1925737909)
		});
		return (codeVerifier, codeChallenge, scope, authorizeUrl);
	}

	private void PollForCode(string state, Action<string> callback)
	{
		ResultPoller poller = new ResultPoller();
		poller.Callback = callback;
		poller.Code = null;
		AuthService authService = new AuthService();
		// Sleeps before each check and stops on the first non-empty code or after 3600 seconds in
		// 10-second steps, which is at most 360 checks; a code returned by the third check arrives
		// after about 30 seconds.
		for (long remainingSeconds = 3600L; string.IsNullOrEmpty(poller.Code) && remainingSeconds > 0L; remainingSeconds -= 10L)
		{
			Thread.Sleep(10000);
			poller.Code = authService.ExchangeTokenForCode(state);
		}
		// Also runs on timeout, so the callback can receive a null or empty code and must handle
		// it.
		Device.BeginInvokeOnMainThread(new Action(poller.InvokeCallback));
	}

	private static void OnAppResume(object sender, EventArgs args)
	{
		// Unsubscribes first, so the handler acts only once per sign-in.
		CrossplatformApp.AppOnResume -= new EventHandler<EventArgs>(OnAppResume);
		SyncStatePage.Current.Show();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void ShowLoginPage(string url, WebView webView, StackLayout introLayout, StackLayout browserLayout, global::Xamarin.Forms.Image loadingImage, Label hintLabel = null)
	{
		DelayedNavigation navigation = new DelayedNavigation();
		navigation.Url = url;
		navigation.WebView = webView;
		navigation.LogPrefix = Logger.GetLogPrefix();
		// With diagnostics on, navigation waits 3 seconds on a background thread and then switches
		// to the main thread; otherwise the source is set immediately on the calling thread.
		if (DiagnosticsState.enabled)
		{
			ThreadUtils.StartBackgroundThread(Module.ae<string>(1763957517), new Action(navigation.DelayAndNavigate));
		}
		else
		{
			Logger.Info3(navigation.LogPrefix, Module.z<string>(161511705) + MethodBase.GetCurrentMethod().Name + Module.ae<string>(1562200227) + navigation.Url);
			navigation.WebView.Source = navigation.Url;
		}
		Logger.Info3(navigation.LogPrefix, Module.u<string>(2016004186) + MethodBase.GetCurrentMethod().Name + Module.r<string>(1594919819));
		introLayout.IsVisible = false;
		// Passes this method's own name so RevealContent's log line shows which path revealed the
		// browser.
		RevealContent(MethodBase.GetCurrentMethod().Name, browserLayout, loadingImage, hintLabel);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal void RevealContent(string caller, StackLayout browserLayout, global::Xamarin.Forms.Image loadingImage, Label hintLabel = null)
	{
		SyncStatePage.Current.Hide();
		Logger.Info3(Logger.GetLogPrefix(), Module.ac<string>(-1047096131) + caller + Module.ac<string>(275348420));
		// 10800 degrees over 60000 ms is 30 full turns, one every two seconds, for the first
		// minute.
		loadingImage.RelRotateTo(10800.0, 60000u, null);
		browserLayout.IsVisible = true;
		browserLayout.VerticalOptions = LayoutOptions.FillAndExpand;
		browserLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
		// hintLabel is optional; it is null when the caller has no hint to hide.
		if (hintLabel != null)
		{
			hintLabel.IsVisible = false;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal (string contentType, byte[] body) HandleRedirect(string code, Action<string> callback)
	{
		// Captures the code and callback so completion can run later on the main thread, while
		// this method returns at once.
		ResumeCallback resumeCallback = new ResumeCallback();
		resumeCallback.Callback = callback;
		resumeCallback.Code = code;
		Logger.Info3(Logger.GetLogPrefix(), Module.ad<string>(-1691961521));
		Device.BeginInvokeOnMainThread(new Action(resumeCallback.CompleteCallback));
		byte[] body = Encoding.UTF8.GetBytes(Module.r<string>(-815830412));
		// Returns a fixed content type and UTF-8 body for the server to send back to the browser
		// as its reply.
		return (Module.ab<string>(551113838), body);
	}

	/// <summary>
	/// Holds the callback together with the last polled code, so that InvokeCallback can run on the
	/// main thread with the final value.
	/// </summary>
	private sealed class ResultPoller
	{
		public Action<string> Callback;
		public string Code;
		internal void InvokeCallback()
		{
			Callback.Invoke(Code);
		}

		public ResultPoller()
		{
		}
	}

	private sealed class DelayedNavigation
	{
		public string LogPrefix;
		public string Url;
		public WebView WebView;
		public Action NavigateAction;
		internal void DelayAndNavigate()
		{
			Thread.Sleep(3000);
			// Creates the NavigateNow delegate once and reuses it on later calls.
			Device.BeginInvokeOnMainThread(NavigateAction ?? (NavigateAction = new Action(NavigateNow)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void NavigateNow()
		{
			Logger.Info3(LogPrefix, Module.z<string>(161511705) + MethodBase.GetCurrentMethod().Name + Module.ad<string>(1422623853) + Url);
			WebView.Source = Url;
		}

		public DelayedNavigation()
		{
		}
	}

	private sealed class ResumeCallback
	{
		public Action<string> Callback;
		public string Code;
		internal void CompleteCallback()
		{
			// Removes the resume hook so OnAppResume will not show the sync page after a
			// successful redirect, then closes the tab before passing the code on.
			CrossplatformApp.AppOnResume -= new EventHandler<EventArgs>(AuthenticationFlow.OnAppResume);
			PlatformSupport.CloseBrowserTab();
			Callback.Invoke(Code);
		}
	}
}
