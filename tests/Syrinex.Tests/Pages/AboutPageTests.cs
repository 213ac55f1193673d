using System.Linq;
using syrinex.ui;
using Syrinex.Tests.Ui;
using Xamarin.Forms;
using Xunit;

namespace Syrinex.Tests.Pages
{
    [Collection("Shell")]
    public class AboutPageTests
    {
        // The trial and subscription state comes from the preferences (hidden SQL): UpdateSubscriptionState can't run
        // here, so the About page is not shown in the shell; its two buttons open the licence pages.
        [Fact]
        public void About_opens_the_program_licence_and_the_third_party_licences()
        {
            var shell = HeadlessUi.Run(PageKit.NewShell);
            var about = HeadlessUi.Run(() => new AboutPage());

            HeadlessUi.Run(() => PageKit.Click(about, "btnLicense"));
            var licence = HeadlessUi.Run(() => Assert.IsType<LicensePage>(PageKit.Top(shell)));
            PageKit.WaitFor(() => PageKit.All<Label>(licence).Any());
            var texts = HeadlessUi.Run(() => PageKit.All<Label>(licence).Select(l => l.Text).ToArray());
            Assert.Equal("License", texts[0]);
            Assert.Contains("All rights reserved.", texts[1]);

            HeadlessUi.Run(() => PageKit.Click(about, "btnThirdLicenses"));
            var third = HeadlessUi.Run(() => Assert.IsType<ThirdLicensePage>(PageKit.Top(shell)));
            PageKit.WaitFor(() => PageKit.Named<StackLayout>(third, "slThirdLicense").Children.Count > 0);
            var entries = HeadlessUi.Run(() => PageKit.Named<StackLayout>(third, "slThirdLicense").Children.Cast<StackLayout>()
                .Select(e => (Title: ((Label)e.Children[0]).Text, Text: ((Label)e.Children[1]).Text)).ToList());
            Assert.Equal(
                new[] { "Konscious.Security.Cryptography.Argon2 1.3.1", "Microsoft.Data.Sqlite 10.0.5", "Newtonsoft.Json 13.0.4", "Xamarin.Essentials 1.8.1", "Xamarin.Forms 5.0.0.2662" },
                entries.Select(e => e.Title).OrderBy(t => t, System.StringComparer.Ordinal));
            Assert.All(entries, e => Assert.Contains("Permission is hereby granted, free of charge", e.Text));
        }
    }

    public class ErrorPageTests
    {
        [Fact]
        public void The_error_page_shows_the_code_or_the_crash_and_gets_the_logs_folder()
        {
            HeadlessUi.Run(() =>
            {
                var coded = new ErrorPage("ignored", "E42", "quota exceeded");
                var code = PageKit.Named<Label>(coded, "lbCodeError");
                Assert.True(code.IsVisible);
                Assert.Equal(TextKey.common_error + "E42 => quota exceeded", code.Text);
                Assert.False(PageKit.Named<Editor>(coded, "edtCodeText").IsVisible);

                var crash = new ErrorPage("System.InvalidOperationException: boom", null, "quota exceeded");
                Assert.StartsWith(TextKey.errors_AppCrashed, PageKit.Named<Label>(crash, "lbCodeError").Text);
                var details = PageKit.Named<Editor>(crash, "edtCodeText");
                Assert.True(details.IsVisible && details.IsReadOnly);
                Assert.Equal("System.InvalidOperationException: boom", details.Text);

                string logs = System.IO.Path.Combine(syrinex.platform.PlatformSupport.LocalAppDataFolder, "logs");
                Assert.DoesNotContain(logs, TestEnvironment.Platform.OpenedFolders);
                PageKit.Click(coded, "btnGetLogs");
                Assert.Contains(logs, TestEnvironment.Platform.OpenedFolders);
            });
        }
    }
}
