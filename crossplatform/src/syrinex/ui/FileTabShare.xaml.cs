/*
 * Builds a share tab in code that gets a share link for the selected repository item and lets the
 * user copy it. A selection notification calls SetShareTarget, which stores the repository id and
 * item and hides the results of the previous item. The get-link button passes the stored item to
 * RequestShareLink on a background thread. That method asks the remote client for a link and
 * updates the controls on the UI thread. SetShareTarget must run before the get-link button is
 * used, because the request reads the stored item and repository id.
 */
using global::System;
using global::System.Collections;
using global::System.Threading.Tasks;
using global::Xamarin.Forms;
using global::Xamarin.Forms.Xaml;
using global::Xamarin.Forms.Xaml.Internals;
using global::syrinex.ui.helper;

namespace syrinex.ui
{
	/// <summary>
	/// Share tab for one item of a repository. It requests a share link and lets the user copy it.
	/// </summary>
	public class FileTabShare : Grid, global::IItemSelectionListener
	{
		/// <summary>
		/// Set only by SetShareTarget. RequestShareLink uses it to look up the repository URL.
		/// </summary>
		private long _repoId;

		/// <summary>
		/// Set only by SetShareTarget. ShareLink_Clicked passes it to the background request.
		/// </summary>
		private syrinex.ui.helper.FileExplorerObject _currentItem;

		private StackLayout slTabShare;
		private Label lbTitleShareFile;
		private Button btnGetLink;
		private StackLayout RefreshingInfo;
		private Label lbRefreshingInfo;
		private Label lbShareInfo;
		private Label lbShareError;
		private Editor edtLink;
		private Button btnCopyLink;
		private Label lbShareCopied;

		internal FileTabShare()
		{
			this.InitializeComponent();
			// The themed controls exist only after InitializeComponent has created them, so the
			// theme is applied after that call.
			global::ThemeManager.Instance.ApplyToElement(this.lbTitleShareFile);
			global::ThemeManager.Instance.ApplyToElement(this.lbRefreshingInfo);
			global::ThemeManager.Instance.ApplyToElement(this.lbShareInfo);
			global::ThemeManager.Instance.ApplyToElement(this.lbShareError);
			global::ThemeManager.Instance.ApplyToElement(this.edtLink);
			global::ThemeManager.Instance.ApplyToElement(this.lbShareCopied);
		}
		/// <summary>
		/// Called whenever a new item is selected. It hides every result control left over from the
		/// previous item and resets the error text to the general message.
		/// </summary>
		public void SetShareTarget(long repoId, FileExplorerObject currentItem)
		{
			this._repoId = repoId;
			this._currentItem = currentItem;
			
			this.edtLink.IsVisible = false;
			this.lbShareInfo.IsVisible = false;
			this.lbShareError.IsVisible = false;
			this.btnCopyLink.IsVisible = false;
			this.lbShareCopied.IsVisible = false;
			
			// RequestShareLink can replace this text with a refusal or connection message, so each
			// new item starts from the general message again.
			lbShareError.Text = Module.w<string>(1171977070);
		}
		void global::IItemSelectionListener.NotifyItemSelected(long repoId, FileExplorerObject currentItem)
		{
			this.SetShareTarget(repoId, currentItem);
		}
		void ShareLink_Clicked(object sender, EventArgs e)
		{
			this.btnGetLink.IsEnabled = false;
			this.RefreshingInfo.IsVisible = true;
			this.lbShareInfo.IsVisible = false;
			this.lbShareError.IsVisible = false;
			// The button stays disabled until the background request finishes, so a second request
			// cannot start while one is running.
			syrinex.util.common.ThreadUtils.StartBackgroundThread<syrinex.ui.helper.FileExplorerObject>(Module.v<string>(932461747), RequestShareLink, this._currentItem);
		}
		void RequestShareLink(syrinex.ui.helper.FileExplorerObject a)
		{
			// Runs on the background thread, so this blocking call does not hold up the UI.
			global::RemoteRepositoryClient client = new global::RemoteRepositoryClient(global::AppServices.AppServices.Preferences);
			string repoUrl = global::AppServices.AppServices.FolderLocator.GetRepositoryUrl(this._repoId);
			// The item's NameAndPath and the repository URL identify what to share.
			global::LinkProblemResponse data = client.RequestRepoInfo(a.NameAndPath, repoUrl);
			// The request runs on a background thread, so every change to the controls is
			// marshalled back to the UI thread.
			Device.BeginInvokeOnMainThread(() =>
			{
					
				if (data != null)
				{
					// An error is reported only when no link came back and the response flags an
					// internet problem or carries the service's refusal. An empty link without either
					// still takes the success path and shows an empty editor.
					if (String.IsNullOrEmpty(data.link) && (data.isInternetProblem || data.Error != null))
					{
						this.RefreshingInfo.IsVisible = false;
						this.lbShareError.IsVisible = true;
						this.btnGetLink.IsEnabled = true;
						// The general error text is replaced by the refusal's or the connection
						// message. It is set back to the general message only by SetShareTarget.
						this.lbShareError.Text = data.Error ?? Module.r<string>(-1422755751);
						return;
					}
					// Success path: the link goes into the read-only editor, and the copy button
					// appears below it.
					this.edtLink.Text = data.link;
					this.lbShareInfo.IsVisible = true;
					this.lbShareError.IsVisible = false;
					this.btnCopyLink.IsVisible = true;
					// Only Android and iOS get a different copy-button caption here;
					// CopyLink_Clicked shows the "copied" label on the other platforms.
					if (syrinex.platform.PlatformSupport.CurrentPlatformKind == syrinex.platform.PlatformKind.ANDROID || syrinex.platform.PlatformSupport.CurrentPlatformKind == syrinex.platform.PlatformKind.IOS)
					{
						this.btnCopyLink.Text = Module.z<string>(516328080);
					}
				}
				else
				{
					// With no response at all, the error label shows whatever text it already
					// holds. That is the general message after SetShareTarget, or an earlier
					// refusal if one came back for the same item.
					this.edtLink.Text = "";
					this.lbShareError.IsVisible = true;
					this.lbShareInfo.IsVisible = false;
					this.btnCopyLink.IsVisible = false;
				}
				
				// Both the success and null-response paths reach this point; only the
				// flagged-error branch returns early. The editor is therefore shown even when it
				// is empty, and the view then scrolls to the copy button.
				this.edtLink.IsVisible = true;
				this.btnGetLink.IsEnabled = true;
				this.RefreshingInfo.IsVisible = false;
				((ScrollView)this.slTabShare.Parent.Parent.Parent.Parent).ScrollToAsync(this.btnCopyLink, ScrollToPosition.End, true);
			});
		}
		void CopyLink_Clicked(object sender, EventArgs e)
		{
			// Copies whatever the editor currently holds, so after a null response this is an
			// empty string.
			syrinex.platform.PlatformSupport.SetClipboardText(this.edtLink.Text);
			// Outside Android and iOS the "copied" label is shown, and it stays visible until
			// SetShareTarget hides it.
			if (syrinex.platform.PlatformSupport.CurrentPlatformKind != syrinex.platform.PlatformKind.ANDROID && syrinex.platform.PlatformSupport.CurrentPlatformKind != syrinex.platform.PlatformKind.IOS)
			{
				this.lbShareCopied.IsVisible = true;
			}
		}

		/// <summary>
		/// Supplies the parent chain (target, slTabShare, this) that the font-size converter and
		/// the image markup extension read while converting values.
		/// </summary>
		private IServiceProvider CreateServiceProvider(object target, BindableProperty property)
		{
			XamlServiceProvider provider = new XamlServiceProvider();
			provider.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(new object[] { target, this.slTabShare, this }, property, null));
			return provider;
		}

		/// <summary>
		/// Converts a font size string through the extended converter, using a service provider
		/// built for the given target and property.
		/// </summary>
		private object ConvertFontSize(string value, object target, BindableProperty property)
		{
			return ((IExtendedTypeConverter)new FontSizeConverter()).ConvertFromInvariantString(value, this.CreateServiceProvider(target, property));
		}

		/// <summary>
		/// Creates every control, sets its properties, wires both click handlers, and adds the
		/// controls to slTabShare in display order. Initial visibility comes from converted
		/// strings. Must run before any field here is used, because it assigns all of them.
		/// </summary>
		private void InitializeComponent()
		{
			this.slTabShare = new StackLayout();
			this.lbTitleShareFile = new Label();
			this.btnGetLink = new Button();
			this.RefreshingInfo = new StackLayout();
			ImageProviderExtension refreshingImageSource = new ImageProviderExtension();
			Image imgRefreshing = new Image();
			this.lbRefreshingInfo = new Label();
			this.lbShareInfo = new Label();
			this.lbShareError = new Label();
			this.edtLink = new Editor();
			this.btnCopyLink = new Button();
			this.lbShareCopied = new Label();

			this.slTabShare.StyleId = Module.ae<string>(-812879012);
			this.lbTitleShareFile.StyleId = Module.q<string>(1745396518);
			this.btnGetLink.StyleId = Module.r<string>(678630934);
			this.RefreshingInfo.StyleId = Module.ab<string>(66410348);
			this.lbRefreshingInfo.StyleId = Module.ad<string>(1860165556);
			this.lbShareInfo.StyleId = Module.z<string>(-863546730);
			this.lbShareError.StyleId = Module.ab<string>(-639741626);
			this.edtLink.StyleId = Module.ab<string>(-391599398);
			this.btnCopyLink.StyleId = Module.t<string>(32202701);
			this.lbShareCopied.StyleId = Module.z<string>(1770584777);

			this.slTabShare.SetValue(StackLayout.OrientationProperty, StackOrientation.Vertical);

			this.lbTitleShareFile.SetValue(Element.ClassIdProperty, Module.r<string>(1387429464));
			this.lbTitleShareFile.SetValue(Label.TextProperty, Module.z<string>(1392773693));
			this.lbTitleShareFile.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString(Module.ae<string>(-1174471127)));
			this.lbTitleShareFile.SetValue(Label.FontSizeProperty, this.ConvertFontSize(Module.t<string>(-1677486447), this.lbTitleShareFile, Label.FontSizeProperty));
			this.lbTitleShareFile.SetValue(Label.FontAttributesProperty, new FontAttributesConverter().ConvertFromInvariantString(Module.z<string>(-958494288)));
			this.slTabShare.Children.Add(this.lbTitleShareFile);

			this.btnGetLink.SetValue(Element.ClassIdProperty, Module.q<string>(618369914));
			this.btnGetLink.SetValue(Button.TextProperty, Module.ad<string>(-647777307));
			this.btnGetLink.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
			this.btnGetLink.SetValue(Button.PaddingProperty, new Thickness(7d));
			this.btnGetLink.SetValue(VisualElement.BackgroundColorProperty, new Color(0.23137255012989044d, 0.32549020648002625d, 0.5176470875740051d, 1d));
			this.btnGetLink.SetValue(Button.TextColorProperty, Color.White);
			this.btnGetLink.SetValue(Button.CornerRadiusProperty, 4);
			this.btnGetLink.SetValue(View.MarginProperty, new Thickness(15d, 5d, 5d, 5d));
			this.btnGetLink.Clicked += this.ShareLink_Clicked;
			this.slTabShare.Children.Add(this.btnGetLink);

			this.RefreshingInfo.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
			this.RefreshingInfo.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
			this.RefreshingInfo.SetValue(VisualElement.IsVisibleProperty, new VisualElement.VisibilityConverter().ConvertFromInvariantString(Module.q<string>(1321964887)));
			refreshingImageSource.XamlValue = Module.v<string>(-1797577756);
			imgRefreshing.Source = (ImageSource)((IMarkupExtension)refreshingImageSource).ProvideValue(this.CreateServiceProvider(imgRefreshing, Image.SourceProperty));
			imgRefreshing.SetValue(VisualElement.WidthRequestProperty, 30d);
			imgRefreshing.SetValue(VisualElement.HeightRequestProperty, 30d);
			imgRefreshing.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
			this.RefreshingInfo.Children.Add(imgRefreshing);
			this.lbRefreshingInfo.SetValue(Element.ClassIdProperty, Module.q<string>(-1416703126));
			this.lbRefreshingInfo.SetValue(Label.TextProperty, Module.q<string>(1973138258));
			this.lbRefreshingInfo.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
			this.RefreshingInfo.Children.Add(this.lbRefreshingInfo);
			this.slTabShare.Children.Add(this.RefreshingInfo);

			this.lbShareInfo.SetValue(Element.ClassIdProperty, Module.ab<string>(1212078100));
			this.lbShareInfo.SetValue(Label.TextProperty, Module.ab<string>(820727403));
			this.lbShareInfo.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString(Module.u<string>(597281337)));
			this.lbShareInfo.SetValue(Label.FontSizeProperty, this.ConvertFontSize(Module.w<string>(621354563), this.lbShareInfo, Label.FontSizeProperty));
			this.lbShareInfo.SetValue(View.MarginProperty, new Thickness(15d, 5d, 5d, 5d));
			this.lbShareInfo.SetValue(VisualElement.IsVisibleProperty, new VisualElement.VisibilityConverter().ConvertFromInvariantString(Module.r<string>(1998029945)));
			this.slTabShare.Children.Add(this.lbShareInfo);

			this.lbShareError.SetValue(Element.ClassIdProperty, Module.u<string>(-1192598138));
			this.lbShareError.SetValue(Label.TextProperty, "");
			this.lbShareError.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString(Module.ae<string>(-1721678791)));
			this.lbShareError.SetValue(Label.FontSizeProperty, this.ConvertFontSize(Module.ae<string>(1580643796), this.lbShareError, Label.FontSizeProperty));
			this.lbShareError.SetValue(View.MarginProperty, new Thickness(15d, 5d, 5d, 5d));
			this.lbShareError.SetValue(VisualElement.IsVisibleProperty, new VisualElement.VisibilityConverter().ConvertFromInvariantString(Module.ae<string>(-1001745940)));
			this.slTabShare.Children.Add(this.lbShareError);

			this.edtLink.SetValue(InputView.IsReadOnlyProperty, true);
			this.edtLink.SetValue(Element.ClassIdProperty, Module.q<string>(-453181517));
			this.edtLink.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent);
			this.edtLink.SetValue(Editor.FontSizeProperty, this.ConvertFontSize(Module.t<string>(-822641873), this.edtLink, Editor.FontSizeProperty));
			this.edtLink.SetValue(View.MarginProperty, new Thickness(15d, 5d, 5d, 5d));
			this.edtLink.SetValue(VisualElement.IsVisibleProperty, new VisualElement.VisibilityConverter().ConvertFromInvariantString(Module.q<string>(1762860530)));
			this.slTabShare.Children.Add(this.edtLink);

			this.btnCopyLink.SetValue(Element.ClassIdProperty, Module.z<string>(-1236563146));
			this.btnCopyLink.SetValue(Button.TextProperty, Module.ac<string>(1849333813));
			this.btnCopyLink.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
			this.btnCopyLink.SetValue(Button.PaddingProperty, new Thickness(7d));
			this.btnCopyLink.SetValue(VisualElement.BackgroundColorProperty, new Color(0.23137255012989044d, 0.32549020648002625d, 0.5176470875740051d, 1d));
			this.btnCopyLink.SetValue(Button.TextColorProperty, Color.White);
			this.btnCopyLink.SetValue(Button.CornerRadiusProperty, 4);
			this.btnCopyLink.SetValue(View.MarginProperty, new Thickness(15d, 5d, 5d, 5d));
			this.btnCopyLink.SetValue(VisualElement.IsVisibleProperty, new VisualElement.VisibilityConverter().ConvertFromInvariantString(Module.ae<string>(-1001745940)));
			this.btnCopyLink.Clicked += this.CopyLink_Clicked;
			this.slTabShare.Children.Add(this.btnCopyLink);

			this.lbShareCopied.SetValue(Element.ClassIdProperty, Module.aa<string>(913260573));
			this.lbShareCopied.SetValue(Label.TextProperty, Module.t<string>(-371181661));
			this.lbShareCopied.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString(Module.r<string>(1930844924)));
			this.lbShareCopied.SetValue(Label.FontSizeProperty, this.ConvertFontSize(Module.ad<string>(-1582270910), this.lbShareCopied, Label.FontSizeProperty));
			this.lbShareCopied.SetValue(View.MarginProperty, new Thickness(15d, 5d, 5d, 5d));
			this.lbShareCopied.SetValue(VisualElement.IsVisibleProperty, new VisualElement.VisibilityConverter().ConvertFromInvariantString(Module.r<string>(1998029945)));
			this.slTabShare.Children.Add(this.lbShareCopied);

			this.Children.Add(this.slTabShare);
		}
	}
}
