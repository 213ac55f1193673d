/*
 * Fills the slThirdLicense layout with third-party license text read from embedded resources whose
 * names start with "App_License.Third._". LoadLicenses, also reached through
 * IInitializable.Initialize, schedules Load on the main thread. On WPF it first moves to a
 * background thread that waits 100 ms. Load clears the layout, reads each matching resource with
 * ReadLciense, and adds one block per resource: the first line becomes a bold title and the
 * remaining lines an indented description. Resources with fewer than two lines are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using syrinex.ui.helper;
using syrinex.ui.style;
using System.Reflection;
using System.IO;
using syrinex.platform;
using syrinex.util.common;

namespace syrinex.ui
{
	public sealed partial class ThirdLicensePage : Grid, IInitializable
	{
		public ThirdLicensePage()
		{
			InitializeComponent();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void LoadLicenses()
		{
			// Both branches end in Device.BeginInvokeOnMainThread, so Load always runs on the main
			// thread; only the WPF path adds the background delay.
			if (PlatformSupport.CurrentPlatformKind == PlatformKind.WPF)
            {
                ThreadUtils.StartBackgroundThread(nameof(ThirdLicensePage) + ":" + nameof(LoadLicenses), LoadLicenseDelayed);
            }
            else
            {
                LoadLicenseAsync();
            }
        }

        private void LoadLicenseAsync()
        {
            Device.BeginInvokeOnMainThread(Load);
        }

		/// <summary>
		/// Always true, so IInitializable.IsInitialized reports the page as initialized even before
		/// any license has been loaded.
		/// </summary>
		public bool IsAvailable()
		{
            return true;
        }

        bool IInitializable.IsInitialized()
        {
            return IsAvailable();
        }

        void IInitializable.Initialize()
        {
            LoadLicenses();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Load()
        {
            // Clearing first keeps repeated calls from stacking duplicate license blocks.
            slThirdLicense.Children.Clear();

			double[] frameMarginArray = new double[] { 0, 5, 0, 0 };
			double[] frameMarginChildArray = new double[] { 20, 0, 0, 0 };          //desc
			string filterLicense = "App_License.Third._";

			Assembly assembly = EmbeddedResources.GetEmbeddedResourceAssembly();
			var resourceNames = assembly.GetManifestResourceNames();
			var resourceNameList = new List<string>(resourceNames.Length);
			resourceNameList.Sort();

			// Blocks appear in the order GetManifestResourceNames returns the names. The prefix
			// test is ordinal and case-sensitive.
			foreach (var resName in resourceNames)
			{
				if (resName.StartsWith(filterLicense, StringComparison.Ordinal))
				{
					List<String> licenseText = ReadLciense(assembly, resName);
					// Null means the resource stream was missing. A block needs a title line plus
					// at least one description line. Example: lines "A", "B", "C" give the title
					// "A" and the description "B" and "C" on separate lines.
					if (licenseText != null && licenseText.Count > 1)
					{
						StackLayout frameLicense = new StackLayout();
						frameLicense.Orientation = StackOrientation.Vertical;
						frameLicense.HorizontalOptions = LayoutOptions.FillAndExpand;
						frameLicense.Margin = new Thickness(frameMarginArray[0], frameMarginArray[1], frameMarginArray[2], frameMarginArray[3]);

						// title
						Label lblLicenseTitle = new Label();
						lblLicenseTitle.Text = licenseText[0];
						lblLicenseTitle.ClassId = PageAutomationId.ID_LICENSE_TEXT;
						lblLicenseTitle.FontSize = FontSizes.ScaledSize18;
						lblLicenseTitle.TextColor = Color.FromRgb(UIConstants.LICENSE_TEXT_COLOR_R, UIConstants.LICENSE_TEXT_COLOR_G, UIConstants.LICENSE_TEXT_COLOR_B);
						lblLicenseTitle.FontAttributes = FontAttributes.Bold;
						frameLicense.Children.Add(lblLicenseTitle);

						//desc 
						Label lblDescription = new Label();
						lblDescription.Text = string.Join(Environment.NewLine, licenseText.Skip(1));
						lblDescription.ClassId = PageAutomationId.ID_LICENSE_TEXT;
						lblDescription.FontSize = FontSizes.ScaledSize16;
						lblDescription.FontAttributes = FontAttributes.None;
						lblDescription.TextColor = Color.FromRgb(UIConstants.LICENSE_TEXT_COLOR_R, UIConstants.LICENSE_TEXT_COLOR_G, UIConstants.LICENSE_TEXT_COLOR_B);
						lblDescription.Margin = new Thickness(frameMarginChildArray[0], frameMarginChildArray[1], frameMarginChildArray[2], frameMarginChildArray[3]);
						frameLicense.Children.Add(lblDescription);

						slThirdLicense.Children.Add(frameLicense);
					}
				}
			}
		}

		/// <summary>
		/// Returns null when the named resource has no stream. Otherwise it returns every UTF-8
		/// line with its line ending removed, which can be an empty list.
		/// </summary>
		private List<String> ReadLciense(Assembly assembly, String name)
		{
			List<String> foo = new List<String>();
			using (Stream stream = assembly.GetManifestResourceStream(name))
			{
				if (stream == null)
				{
					return null;
				}

				using (StreamReader reader = new StreamReader(stream, System.Text.Encoding.UTF8))
				{
					String line;
					while ((line = reader.ReadLine()) != null)
					{
						foo.Add(line);
					}
				}
			}

			return foo;
		}

        private void LoadLicenseDelayed()
        {
            System.Threading.Thread.Sleep(100);
            LoadLicenseAsync();
        }
    }
}
