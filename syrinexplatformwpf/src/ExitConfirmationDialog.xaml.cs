/*
 * Asks the user to confirm quitting. The caller reads DialogResult, which is true from Quit and
 * false from Cancel, and a ticked don't-ask box turns later confirmations off through
 * CrossplatformApp.
 */
using syrinex.ui.helper;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;

namespace syrinex.platform.wpf
{
    public partial class ExitConfirmationDialog : Window
    {
        public ExitConfirmationDialog()
        {
            InitializeComponent();
            // get the dir of the assembly
            string basedir = Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName;

            // The icon file is loaded from the folder holding this assembly, not from the working
            // directory.
            string iconPath = Path.Combine(basedir, "app-icon-256x256.png");
            TheIcon.Source = new BitmapImage(new Uri(iconPath));

            bool showCheckbox = CrossplatformApp.ShowCheckboxes();
            // Hidden keeps the checkbox's layout space, unlike Collapsed.
            DontAskAgain.Visibility = showCheckbox ? Visibility.Visible : Visibility.Hidden;
        }

        private void QuitButton_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is bool?, so comparing with true treats null as unchecked.
            if (true == DontAskAgain.IsChecked)
            {
                CrossplatformApp.DisableConfirmExit();
            }
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
