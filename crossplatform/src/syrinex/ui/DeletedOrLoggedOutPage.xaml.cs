/*
 * Shows a notice that the account was deleted or the session was logged out. On WPF, UWP and Mac
 * it also adds an exit button that logs the event and ends the whole process.
 */
using System;

using syrinex.platform;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using syrinex.logger;

namespace syrinex.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class DeletedOrLoggedOutPage : StackLayout
    {
        bool isDeleted;
        public DeletedOrLoggedOutPage(bool isDeleted)
        {
            this.isDeleted = isDeleted;
            
            this.InitializeComponent();
            SyncStatePage.Current.ShowMessage("ru");
            SyncStatePage.Current.Hide();
            // The constructor flag picks the text: true gives "deletedMT", false gives
            // "loggedOutMT".
            lblInfo.Text = isDeleted ? "deletedMT" : "loggedOutMT";

            // Other platforms get no exit button, so on them this page offers no way to leave.
            if (PlatformSupport.CurrentPlatformKind == PlatformKind.WPF || PlatformSupport.CurrentPlatformKind == PlatformKind.UWP || PlatformSupport.CurrentPlatformKind == PlatformKind.MAC)
            {
                Button btnExit = new Button();
                btnExit.ClassId = "AuthButton";
                btnExit.Text = "exit";
                btnExit.HorizontalOptions = LayoutOptions.Center;
                btnExit.Padding = 5;
                btnExit.Margin = 10;
                btnExit.FontSize = 18;
                btnExit.Clicked += BtnExit_Clicked;
                slForExitButton.Children.Add(btnExit);

                // The button is built in code rather than in XAML, so the theme is applied to it
                // here.
                ThemeManager.Instance.ApplyToElement(btnExit);

            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void BtnExit_Clicked(object sender, EventArgs e)
        {
            Logger.Info3(Logger.GetLogPrefix(), "sdk was loged out!");
            // Ends the process at once with exit code 0.
            System.Environment.Exit(0);
        }
    }

}
