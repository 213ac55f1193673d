/*
 * Shows the text of an embedded license file inside a Grid, using the file's first line as a bold
 * title and the remaining lines as one body label. Initialization through IInitializable calls
 * ShowLicenseWhenReady. On WPF, a background thread waits 100 ms and then continues; other
 * platforms continue at once. Either way, the labels are built on the main thread through
 * Device.BeginInvokeOnMainThread. Each load clears slLicense before it adds anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

using Xamarin.Forms;
using syrinex.ui.helper;
using syrinex.util.common;
using syrinex.platform;
using System.IO;
using System.Text;

namespace syrinex.ui
{
    public sealed partial class LicensePage : Grid, IInitializable
    {
        public LicensePage()
        {
            InitializeComponent();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ShowLicenseWhenReady()
        {
            // Only WPF gets the background thread with the 100 ms sleep; every other platform goes
            // directly to ModifyLicenseTab on the calling thread.
            if (PlatformSupport.CurrentPlatformKind == PlatformKind.WPF)
            {
                ThreadUtils.StartBackgroundThread(
                    Module.ae<string>(487695899),
                    () =>
                    {
                        Thread.Sleep(100);
                        ModifyLicenseTab();
                    });
            }
            else
            {
                ModifyLicenseTab();
            }
        }

        private void ModifyLicenseTab()
        {
            // Moves the work onto the UI thread, which is needed because the WPF path reaches this
            // method from a background thread.
            Device.BeginInvokeOnMainThread(
                () =>
                {
                    LoadLicenseInfo();
                });
        }

        public bool CanDisplay()
        {
            return true;
        }

        /// <summary>
        /// CanDisplay returns true unconditionally, so this reports the page as initialized in
        /// every case.
        /// </summary>
        bool IInitializable.IsInitialized()
        {
            return CanDisplay();
        }

        void IInitializable.Initialize()
        {
            ShowLicenseWhenReady();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void LoadLicenseInfo()
        {
            // Clearing first means a repeated load replaces the earlier labels instead of adding a
            // second copy.
            slLicense.Children.Clear();

            Assembly assembly = EmbeddedResources.GetEmbeddedResourceAssembly();

            List<string> lines = ReadEmbeddedResourceFileAsList(assembly, Module.r<string>(98974650) /*"Resources.LICENSE_LIBRARY.txt"*/);

            // At least two lines are required, so a missing resource (null), an empty file or a
            // title-only file leaves slLicense empty.
            if (lines != null && lines.Count > 1)
            {
                StackLayout slLicenseText = new StackLayout();
                slLicenseText.Orientation = StackOrientation.Vertical;
                slLicenseText.HorizontalOptions = LayoutOptions.FillAndExpand;
                slLicenseText.Margin = new Thickness(left: 0, top: 5, right: 0, bottom: 0);

                Label lLicenseTitle = new Label() { Text = lines[0] };
                lLicenseTitle.ClassId = Module.aa<string>(-798081737) /*"license-title"*/;
                lLicenseTitle.TextColor = Color.FromRgb(UIConstants.LICENSE_TEXT_COLOR_R, UIConstants.LICENSE_TEXT_COLOR_G, UIConstants.LICENSE_TEXT_COLOR_B);
                lLicenseTitle.FontAttributes = FontAttributes.Bold;
                lLicenseTitle.FontSize = style.FontSizes.ScaledSize18;
                slLicenseText.Children.Add(lLicenseTitle);

                // For example, the lines ["T", "a", "", "b"] produce the title "T" and a body of
                // "a", a blank line, then "b", joined by Environment.NewLine.
                Label lLicenseText = new Label() { Text = string.Join(Environment.NewLine, lines.Skip(1)) };
                lLicenseText.ClassId = Module.aa<string>(1605051337) /*"license-text"*/;
                lLicenseText.FontSize = style.FontSizes.ScaledSize16;
                lLicenseText.TextColor = Color.FromRgb(UIConstants.LICENSE_TEXT_COLOR_R, UIConstants.LICENSE_TEXT_COLOR_G, UIConstants.LICENSE_TEXT_COLOR_B);
                slLicenseText.Children.Add(lLicenseText);
                slLicense.Children.Add(slLicenseText);
            }
        }

        private List<string> ReadEmbeddedResourceFileAsList(Assembly assembly, string fileName)
        {
            List<string> resultLines = new List<string>();

            // For an unknown resource name the stream is null, and the method then returns null
            // rather than an empty list.
            using (var stream = assembly.GetManifestResourceStream(fileName))
            {
                if (stream == null)
                {
                    return null;
                }

                using (var streamReader = new StreamReader(stream, Encoding.UTF8))
                {
                    string line;

                    // ReadLine removes the line endings, but blank lines stay as empty strings, so
                    // paragraph gaps survive the later join.
                    while ((line = streamReader.ReadLine()) != null)
                    {
                        resultLines.Add(line);
                    }
                }
            }

            return resultLines;
        }
    }
}
