using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using syrinex.platform;
using syrinex.ui.helper;

namespace syrinex.ui
{
	public class DevicePage : StackLayout, global::IInitializable
	{
		internal global::PageSettings OwnDevice;
		internal System.Collections.Generic.List<global::PageSettings> PairedDevices;
		internal System.Collections.Generic.List<global::PageSettings> UnpairedDevices;

		private Label lbDeviceErrorInfo;
		private Label lbDeviceTapInfo;
		private Grid grdDeviceMain;
		private StackLayout Devices;

		public DevicePage ()
		{
			InitializeComponent ();
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void LoadDevices ()
		{
			PairedDevices = new List<global::PageSettings> ();
			UnpairedDevices = new List<global::PageSettings> ();

			var Devices = GetRemoteDevices ();

			this.PairedDevices = Devices.Where ((arg) => arg.IsPublished == true).ToList();
			this.UnpairedDevices = Devices.Where ((arg) => arg.IsPublished == false).ToList();

			RenderDeviceList ();

			global::AppServices.AppServices.DeviceSync.AddPeerConnectionsChangedHandler (PeerConnectionsChanged_Handler);
			global::AppServices.AppServices.DeviceList.DevicesChanged += DevicesChanged_Handler;

			global::SyncStatePage.Current.ShowMessage (Module.t<string> (-1792415709));
		}

		public bool StopListening()
		{
			global::AppServices.AppServices.DeviceSync.RemovePeerConnectionsChangedHandler(PeerConnectionsChanged_Handler);
			global::AppServices.AppServices.DeviceList.DevicesChanged -= DevicesChanged_Handler;
			return true;
		}

		void global::IInitializable.Initialize ()
		{
			LoadDevices ();
		}

		bool global::IInitializable.IsInitialized ()
		{
			return StopListening ();
		}

		private void DevicesChanged_Handler(object sender, EventArgs e)
		{
		  Xamarin.Forms.Device.BeginInvokeOnMainThread (UpdateDeviceList);
		}


		private void PeerConnectionsChanged_Handler(object sender, EventArgs e)
		{
		  Xamarin.Forms.Device.BeginInvokeOnMainThread (UpdateDeviceList);
		}

		private List<global::PageSettings> GetRemoteDevices()
		{
			var fileIndex = global::AppServices.AppServices.FileIndex;
			var preferences = global::AppServices.AppServices.Preferences;
			var localDeviceName = preferences?.Title;
			var database = fileIndex.GetTransactionRunner ();
			var dev_self = new List<global::PageSettings> ();

			database.RunInTransaction ((conn, dbTxn) => { dev_self = database.Labels.GetAll (conn, dbTxn); });

			OwnDevice = dev_self.Where (d => d.Title.Equals(localDeviceName, StringComparison.Ordinal)).FirstOrDefault();

			dev_self.Remove (OwnDevice);

			return dev_self;
		}

		private void UpdateDeviceList()
		{
			var dev_devices = GetRemoteDevices ();
			this.PairedDevices.RemoveAll (d => !dev_devices.Any (n => n.Title.Equals (d.Title, StringComparison.Ordinal)));
			this.UnpairedDevices.RemoveAll (d => !dev_devices.Any (n => n.Title.Equals (d.Title, StringComparison.Ordinal)));
			foreach (var device in dev_devices) { 
				var foundLocal = this.PairedDevices.Where (d => d.Title.Equals (device.Title, StringComparison.Ordinal)).FirstOrDefault();
				if (foundLocal != null && !String.IsNullOrEmpty(foundLocal.Title)) {
					this.PairedDevices.Remove (foundLocal);
					(device.IsPublished ? this.PairedDevices : this.UnpairedDevices).Add (device);
				} else {
					var foundOther = this.UnpairedDevices.Where (d => d.Title.Equals (device.Title, StringComparison.Ordinal)).FirstOrDefault();
					if (foundOther != null && !String.IsNullOrEmpty(foundOther.Title)) {
						this.UnpairedDevices.Remove (foundOther);
						(device.IsPublished ? this.PairedDevices : this.UnpairedDevices).Add (device);
					} /* outside list */
					else if (device.IsPublished) {
						this.PairedDevices.Add (device);
					} else {
						this.UnpairedDevices.Add (device);
					}
				}
			}

			RenderDeviceList ();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void RenderDeviceList()
		{
			Devices.Children.Clear ();

			/* Header of the Local Device */
			var lb_device_headline1 = new Label () {
				Text = Module.z<string> (-1113837154),
				FontSize = style.FontSizes.ScaledSize22,
				Margin = new Xamarin.Forms.Thickness(0, 10, 0, 0),
				ClassId = Module.ae<string> (-196184211),
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			global::ThemeManager.Instance.ApplyToElement (lb_device_headline1);
			Devices.Children.Add (lb_device_headline1);

			/* Local Device */
			RenderDeviceList(OwnDevice != null ? new List<global::PageSettings>() { OwnDevice } : new List<global::PageSettings>(), true);

			/* Header of other Device */
			var lb_device_headline2 = new Label () {
				Text = Module.v<string> (-1351415742),
				FontSize = style.FontSizes.ScaledSize22,
				ClassId = Module.ae<string> (-196184211),
				Margin = new Xamarin.Forms.Thickness(0, 10, 0, 0),
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			global::ThemeManager.Instance.ApplyToElement (lb_device_headline2);
			Devices.Children.Add (lb_device_headline2);

			/* Other Devices */
			RenderDeviceList(this.PairedDevices, false);

			/* Render Pending Devices */
			if (this.UnpairedDevices.Count > 0) {
				/* Header of Pending Devices */
				var lb_device_headline3 = new Label () {
					Text = Module.ab<string> (1190531452),
					FontSize = style.FontSizes.ScaledSize22,
					Margin = new Xamarin.Forms.Thickness(0, 10, 0, 0),
					ClassId = Module.w<string> (433728848),
					FontAttributes = FontAttributes.Bold,
					HorizontalTextAlignment = TextAlignment.Center,
					HorizontalOptions = LayoutOptions.CenterAndExpand
				};
				global::ThemeManager.Instance.ApplyToElement (lb_device_headline3);
				Devices.Children.Add (lb_device_headline3);
			}

			/* Showing devices which are waiting for approval */
			RenderDeviceList(this.UnpairedDevices.ToList(), false, true);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void RenderDeviceList(List<global::PageSettings> DeviceList, bool LocalDevice, bool PendingDevice = false)
		{
			var ConnectedList = global::AppServices.AppServices.DeviceSync.GetSessionNames ();

			foreach (var dev in DeviceList.OrderBy(arg => arg.Path, StringComparer.CurrentCulture)) {
				/* Outer grid for format */
				var grdContainer = new Grid () {
					ClassId = dev.Title,
					ColumnSpacing = 0,
					Padding = 0,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					ColumnDefinitions = new ColumnDefinitionCollection
					{
						new ColumnDefinition { Width = new Xamarin.Forms.GridLength(2, GridUnitType.Star) },
						new ColumnDefinition { Width = new Xamarin.Forms.GridLength(2, GridUnitType.Star) },
						new ColumnDefinition { Width = new Xamarin.Forms.GridLength(6, GridUnitType.Star) }
					},
					Effects = { new TooltipEffect() { Tooltip = Module.ac<string> (544645010) } }
						};
				grdContainer.Effects.Add (new global::PlainRoutingEffect ());
				var tgr = new TapGestureRecognizer ();
				tgr.Tapped += OpenDeviceStatus;
				grdContainer.GestureRecognizers.Add (tgr);

				/* Center the symbol and give it a fixed width */
				var iSole = new Image () { WidthRequest = 30, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand};

				var frmSole = new Frame () { Content = iSole, HasShadow = false, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand};

				grdContainer.Children.Add (frmSole);
				Grid.SetColumn (frmSole, 0);

				/* Logo */
				var iType = new Image () {
					Source = ImageProviderExtension.MakeImageSource (Module.r<string> (-956980904) + dev.Subtitle), 
					WidthRequest = 100, 
                  };
						if (PlatformSupport.CurrentPlatformKind == PlatformKind.ANDROID || PlatformSupport.CurrentPlatformKind == PlatformKind.IOS) {
						 	iType.MinimumWidthRequest = 50;
							iType.MinimumHeightRequest = 50;
						} else {
							 iType.VerticalOptions = LayoutOptions.CenterAndExpand;
							 iType.MinimumWidthRequest = 70;
							 iType.MinimumHeightRequest = 70;
						}
				
				var frmType = new Frame () { Content = iType, HasShadow = false, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand };

				grdContainer.Children.Add (frmType);
				Grid.SetColumn (frmType, 1);

				var spContainer = new StackLayout () {
					Orientation = StackOrientation.Vertical,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Margin = 15,
				};

				var lbDeviceName = new Label () {
					Text = dev.Path,
					FontSize = style.FontSizes.ScaledSize18,
					TextColor = Color.Black,
					ClassId = Module.w<string> (-726240859)
				};
				global::ThemeManager.Instance.ApplyToElement (lbDeviceName);
				spContainer.Children.Add (lbDeviceName);

				var lbDeviceSubName = new Label () {
					FontSize = style.FontSizes.ScaledSize15,
					Text = dev.Description,
					TextColor = Color.Black,
					ClassId = Module.ae<string> (1072423735)
				};
				global::ThemeManager.Instance.ApplyToElement (lbDeviceSubName);
				spContainer.Children.Add (lbDeviceSubName);

				var spVersionContainer = new StackLayout () {
					Orientation = StackOrientation.Horizontal
				};

				var versionString = dev.Language;
				var i = (versionString?.Length ?? 0) - 2;
				if (versionString == null || versionString.Length == 0) {
					versionString = Module.aa<string> (-1638522102);
				} else if (i >= 3 && versionString [i] == '.' && versionString [i + 1] == '0' && versionString.IndexOf ('.', 0, i) != -1) {
					versionString = versionString.Substring (0, i);
				}
				var lbDeviceVersion = new Label () {
					FontSize = style.FontSizes.ScaledSize15,
					Text = Module.aa<string> (-414394076) + versionString,
					ClassId = Module.ad<string> (610437710)
				};
				global::ThemeManager.Instance.ApplyToElement (lbDeviceVersion);
				spVersionContainer.Children.Add (lbDeviceVersion);

				spContainer.Children.Add (spVersionContainer);

				var defaultFont = Device.GetNamedSize(NamedSize.Default, typeof(Label));

				if (LocalDevice == false) {
					if (global::PackageParser.ClampRange (global::PackageParser.DefaultItemCount, global::PackageParser.MaxItemCount, dev.SortOrder, dev.PageNumber) == -1) {
						var lbDeviceWarn = new Label () {
							Text = Module.z<string> (358093093),
							ClassId = Module.z<string> (-1399592801),
							TextColor = Color.Red,
							FontSize = defaultFont,
							FontAttributes = FontAttributes.None,
						};
						spVersionContainer.Children.Add (lbDeviceWarn);
					}

					/* Is the device connected? */
					if (ConnectedList.Contains (dev.Title, StringComparer.Ordinal)) {
						/* Device is connected */
						var lbConnected = new Label () {
							Text = Module.v<string> (587998639),
							ClassId = Module.w<string> (1449575182),
							FontSize = style.FontSizes.ScaledSize15,
						};
						global::ThemeManager.Instance.ApplyToElement (lbConnected);

						spContainer.Children.Add (lbConnected);

						if (!PendingDevice) {
							iSole.Source = ImageProviderExtension.MakeImageSource (Module.z<string> (648643408));
						}
					} else {
						/* Device is not connected, show when it was last seen */
						var lastConnect = global::UnixTime.FromUnixSecondsLocal (dev.Size);
						var lastConnectText = lastConnect.ToShortDateString ();
						if (lastConnect.Date == DateTime.Now.Date) {
							lastConnectText = lastConnect.ToShortTimeString ();
						}
						var lbLastConnect = new Label () {
							TextColor = Color.Black,
							FontSize = style.FontSizes.ScaledSize15,
							Text = Module.u<string> (-1868657139) + lastConnectText,
							ClassId = Module.ab<string> (-1290890828)
						};
						global::ThemeManager.Instance.ApplyToElement (lbLastConnect);

						spContainer.Children.Add (lbLastConnect);

						if (!PendingDevice) {
							iSole.Source = ImageProviderExtension.MakeImageSource (Module.w<string> (1468463444));
						}
					}
				}

                var lbDeviceListenInfo = new StackLayout () {
                    Orientation = StackOrientation.Horizontal,
                };

				var lbListenStatus = new Label () {
					FontSize = style.FontSizes.ScaledSize15,
					Text = dev.IsPublished ? Module.ac<string> (193191409) : Module.w<string> (-1340510875),
					ClassId = Module.u<string> (-137142377)
				};
                lbDeviceListenInfo.Children.Add(lbListenStatus);

                global::ThemeManager.Instance.ApplyToElement (lbListenStatus);

                var lbListenArrow = new Label () {
					Text = Module.w<string> (-1328605336),
					FontSize = style.FontSizes.ScaledSize15,
					HorizontalTextAlignment = TextAlignment.End,
					ClassId = Module.aa<string> (-1127223250),
					TextColor = Xamarin.Forms.Color.Blue
				};
                lbDeviceListenInfo.Children.Add(lbListenArrow);

                global::ThemeManager.Instance.ApplyToElement (lbListenArrow);

                spContainer.Children.Add(lbDeviceListenInfo);

				grdContainer.Children.Add (spContainer);
				Grid.SetColumn (spContainer, 2);

				Devices.Children.Add (grdContainer);
			}
		}

		private void OpenDeviceStatus(object sender, EventArgs e)
		{
			var targetPage = new DeviceStatusPage (((Grid)sender).ClassId);

			global::SyncStatePage
		  .Current
		  .AddView(targetPage);
		}

		private void Sw_Toggled(object sender, EventArgs e)
		{

			var sender_sw = (EfficientControls.Switch)sender;
			var sender_sw_userstate = (global::TextValueHolder)(object)sender_sw.UserState;
			var enabled = sender_sw.Switched;
			var obu_name = sender_sw_userstate.Text;

		   global::AppServices.AppServices.DeviceList.SetDeviceEnabled(enabled, obu_name);
		}

		private void DeviceUpdateBtn_Clicked(object sender, EventArgs e)
		{
			var targetPage = new DeviceInfoPage (false);

			global::SyncStatePage
		  .Current
		  .AddView(targetPage);
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			if (width < 0 || height < 0)
			{
				return;
			}

			if (PlatformSupport.CurrentPlatformKind == PlatformKind.ANDROID ||
				PlatformSupport.CurrentPlatformKind == PlatformKind.IOS) {
				
				/* Hide the left and right colum */
				grdDeviceMain.ColumnDefinitions [0].Width = new Xamarin.Forms.GridLength(0, GridUnitType.Star);
				grdDeviceMain.ColumnDefinitions [1].Width = new Xamarin.Forms.GridLength(10, GridUnitType.Star);
				grdDeviceMain.ColumnDefinitions [2].Width = new Xamarin.Forms.GridLength(0, GridUnitType.Star);
			} else {
				if (width < 900)
				{
					grdDeviceMain.ColumnDefinitions[0].Width = new Xamarin.Forms.GridLength(1, GridUnitType.Star);
					grdDeviceMain.ColumnDefinitions[1].Width = new Xamarin.Forms.GridLength(8, GridUnitType.Star);
					grdDeviceMain.ColumnDefinitions[2].Width = new Xamarin.Forms.GridLength(1, GridUnitType.Star);

					return;
				}

				if (width < 1200)
				{
					grdDeviceMain.ColumnDefinitions[0].Width = new Xamarin.Forms.GridLength(2, GridUnitType.Star);
					grdDeviceMain.ColumnDefinitions[1].Width = new Xamarin.Forms.GridLength(6, GridUnitType.Star);
					grdDeviceMain.ColumnDefinitions[2].Width = new Xamarin.Forms.GridLength(2, GridUnitType.Star);

					return;
				}

				grdDeviceMain.ColumnDefinitions[0].Width = new Xamarin.Forms.GridLength(3, GridUnitType.Star);
				grdDeviceMain.ColumnDefinitions[1].Width = new Xamarin.Forms.GridLength(4, GridUnitType.Star);
				grdDeviceMain.ColumnDefinitions[2].Width = new Xamarin.Forms.GridLength(3, GridUnitType.Star);
			}
		}

		private void InitializeComponent()
		{
			lbDeviceErrorInfo = new Label ();
			lbDeviceTapInfo = new Label ();
			grdDeviceMain = new Grid ();
			Devices = new StackLayout ();
			var leftColumn = new ColumnDefinition ();
			var centerColumn = new ColumnDefinition ();
			var rightColumn = new ColumnDefinition ();
			var scrollView = new ScrollView ();

			Orientation = StackOrientation.Vertical;

			lbDeviceErrorInfo.ClassId = Module.aa<string> (-1294149799);
			lbDeviceErrorInfo.Text = "";
			Children.Add (lbDeviceErrorInfo);

			lbDeviceTapInfo.ClassId = Module.u<string> (878830860);
			lbDeviceTapInfo.Text = Module.t<string> (-2141137223);
			lbDeviceTapInfo.FontSize = style.FontSizes.ScaledSize18;
			lbDeviceTapInfo.TextColor = Color.Black;
			lbDeviceTapInfo.Margin = new Thickness (5);
			lbDeviceTapInfo.SetValue (Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter ().ConvertFromInvariantString (Module.w<string> (-1271137548)));
			Children.Add (lbDeviceTapInfo);

			leftColumn.SetValue (ColumnDefinition.WidthProperty, new GridLengthTypeConverter ().ConvertFromInvariantString (Module.z<string> (-993013709)));
			grdDeviceMain.ColumnDefinitions.Add (leftColumn);
			centerColumn.SetValue (ColumnDefinition.WidthProperty, new GridLengthTypeConverter ().ConvertFromInvariantString (Module.t<string> (-89313559)));
			grdDeviceMain.ColumnDefinitions.Add (centerColumn);
			rightColumn.SetValue (ColumnDefinition.WidthProperty, new GridLengthTypeConverter ().ConvertFromInvariantString (Module.z<string> (-993013709)));
			grdDeviceMain.ColumnDefinitions.Add (rightColumn);

			Devices.Orientation = StackOrientation.Vertical;
			Devices.HorizontalOptions = LayoutOptions.CenterAndExpand;
			Grid.SetColumn (Devices, 1);
			grdDeviceMain.Children.Add (Devices);

			scrollView.Content = grdDeviceMain;
			Children.Add (scrollView);
		}
	}
}
