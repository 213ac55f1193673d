using System.Linq;
using syrinex.lib;
using syrinex.ui;
using syrinex.ui.Common.UIHelper;
using Syrinex.Tests.Network;
using Syrinex.Tests.Ui;
using Xamarin.Forms;
using Xunit;

namespace Syrinex.Tests.Pages
{
    [Collection("Shell")]
    public class SettingsPageTests
    {
        // Before the modules are built (and here) there are no preferences or repositories: the page shows the themes.
        [Fact]
        public void A_picked_theme_is_saved_and_shown_picked_and_an_unused_one_can_be_removed()
        {
            try
            {
                HeadlessUi.Run(() =>
                {
                    LocalSettingsStore.setColor("");
                    var shell = PageKit.NewShell();
                    var page = new SettingsPage();
                    ((IInitializable)page).Initialize();
                    var themes = PageKit.Named<Picker>(page, "pckSetthingsTheme");
                    Assert.Equal(new[] { "TitaniumLunarLight", "LunarLight" }, themes.Items.Take(2));

                    themes.SelectedItem = "LunarLight";

                    Assert.Equal("LunarLight", LocalSettingsStore.LoadSettings().Item2);
                    Assert.Equal("LunarLight", ThemeManager.Instance.GetSettings().Settings.Label);
                    var rebuilt = Assert.IsType<SettingsPage>(PageKit.Top(shell));
                    Assert.NotSame(page, rebuilt);
                    Assert.Equal("LunarLight", PageKit.Named<Picker>(rebuilt, "pckSetthingsTheme").SelectedItem);
                    Assert.Equal("", PageKit.Named<Label>(rebuilt, "lbDeviceThemeInfo").Text);

                    // An installed theme that is neither chosen nor in use can be removed; its folder goes.
                    string old = System.IO.Path.Combine(syrinex.platform.PlatformSupport.LocalAppDataFolder, "Themes", "Old" + System.Guid.NewGuid().ToString("N"));
                    System.IO.Directory.CreateDirectory(old);
                    PageKit.Click(rebuilt, "btnShowThemeRemove");
                    var removable = PageKit.Named<Picker>(rebuilt, "pckSelectRemoveTheme");
                    Assert.Contains(System.IO.Path.GetFileName(old), removable.Items);
                    removable.SelectedItem = System.IO.Path.GetFileName(old);
                    PageKit.Click(rebuilt, "btnThemeRemove");
                    Assert.False(System.IO.Directory.Exists(old));
                    Assert.DoesNotContain(System.IO.Path.GetFileName(old), PageKit.Named<Picker>(rebuilt, "pckSetthingsTheme").Items);
                });
            }
            finally
            {
                LocalSettingsStore.setColor("");
            }
        }

        // The delete request itself sends the device id from the preferences (hidden SQL), so it ends there.
        [Fact]
        public void Delete_is_offered_only_once_the_typed_confirmation_matches()
        {
            HeadlessUi.Run(() =>
            {
                var page = new SettingsPage();
                var confirm = PageKit.Named<Frame>(page, "frmDeleteConfirm");
                var delete = PageKit.Named<Button>(page, "btnDeleteConfirm");
                var typed = PageKit.Named<Entry>(page, "etrDeleteConfirm");
                Assert.False(confirm.IsVisible);

                PageKit.Click(page, "btnShowDelete");
                Assert.True(confirm.IsVisible);
                Assert.False(PageKit.Named<Button>(page, "btnShowDelete").IsVisible);

                typed.Text = GlobalConstant.CONFIRM_DELETION.ToLowerInvariant();
                Assert.False(delete.IsEnabled);
                typed.Text = GlobalConstant.CONFIRM_DELETION;
                Assert.True(delete.IsEnabled);
                typed.Text = GlobalConstant.CONFIRM_DELETION + " ";
                Assert.False(delete.IsEnabled);

                PageKit.Click(page, "btnCancelConfirm");
                Assert.False(confirm.IsVisible);
                Assert.Equal("", typed.Text);
            });
        }
    }

    [Collection(StandInServer.Collection)]
    public class SettingsContactTests
    {
        // The save button reads the device id from the preferences (hidden SQL) before it hands the request to its
        // thread; the test hands the same request to the page's thread step with a device the stand-in knows.
        [Fact]
        public void A_contact_email_is_checked_sent_as_pending_and_confirmed_on_the_service()
        {
            string email = "contact-" + System.Guid.NewGuid().ToString("N") + "@mail.example";
            Assert.True(new DeviceAuthService().Connect(StandInServer.ProviderCode("google", email, null), true).IsVisible);
            string device = LocalSettingsStore.LoadSettings().Item3;
            string contact = "new-" + email;

            var page = HeadlessUi.Run(() => new SettingsPage());
            HeadlessUi.Run(() =>
            {
                PageKit.Click(page, "btnContactEdit");
                PageKit.Named<Entry>(page, "etrContactEmail").Text = "not an address";
                PageKit.Click(page, "btnContactSave");
                Assert.Equal(S.INVALID_E_MAIL, PageKit.Named<Label>(page, "lbContactInfo").Text);
                Assert.True(PageKit.Named<Button>(page, "btnContactSave").IsEnabled);
            });

            PageKit.Call(page, "HandleSaveContactResponse", WebHelpers.SerializeJson(new DeviceEmailRequest { email = contact, deviceId = device }));
            PageKit.WaitFor(() => PageKit.Named<Label>(page, "lbPendingEmail").Text == contact);
            Assert.Equal("CONTACT_PENDING_MESSAGE", HeadlessUi.Run(() => PageKit.Named<Label>(page, "lbContactInfo").Text));

            PageKit.Call(page, "HandleActivateResponse", device);
            PageKit.WaitFor(() => PageKit.Named<Label>(page, "lbContactInfo").Text == "CONTACT_UPDATE_SENT");
            var profile = WebHelpers.DeserializeJson<AccountProfile>(WebHelpers.PostWithRetry("contact", device).ReadAsString());
            Assert.Equal(contact, profile.ContactEmail);
            Assert.Null(profile.PendingEmail);
        }
    }
}
