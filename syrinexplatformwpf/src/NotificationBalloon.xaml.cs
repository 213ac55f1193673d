/*
 * Provides the content shown inside a Hardcodet taskbar-icon balloon, with the app icon, a close
 * image, an OK button and an optional don't-show-again box. Each handler finds the owning
 * TaskbarIcon through GetParentTaskbarIcon, so the control must be displayed as that icon's
 * balloon. Pressing OK with the box ticked turns the balloon-on-iconize off through
 * CrossplatformApp.
 */
using syrinex.ui.helper;
using Hardcodet.Wpf.TaskbarNotification;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace syrinex.platform.wpf
{
    public partial class NotificationBalloon : UserControl
    {
        public NotificationBalloon()
        {
            InitializeComponent();
            // get the dir of the assembly
            string basedir = Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName;

            string iconPath = Path.Combine(basedir, "app-icon-256x256.png");
            TheIcon.Source = new BitmapImage(new Uri(iconPath));

            bool showCheckbox = CrossplatformApp.ShowCheckboxes();
            // Hidden keeps the box's layout space, unlike Collapsed.
            DontShowAgain.Visibility = showCheckbox ? Visibility.Visible : Visibility.Hidden;
        }

        private void imgClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TaskbarIcon tb = TaskbarIcon.GetParentTaskbarIcon(this);
            tb.CloseBalloon();
        }

        /// <summary>
        /// Hovering resets the balloon's close timer, so the balloon does not time out while under
        /// the pointer.
        /// </summary>
        private void grid_MouseEnter(object sender, MouseEventArgs e)
        {
            TaskbarIcon tb = TaskbarIcon.GetParentTaskbarIcon(this);
            tb.ResetBalloonCloseTimer();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is bool?, so comparing with true treats null as unchecked.
            if (true == DontShowAgain.IsChecked)
            {
                CrossplatformApp.DisableBaloonOnIconize();
            }
            TaskbarIcon tb = TaskbarIcon.GetParentTaskbarIcon(this);
            tb.CloseBalloon();
        }
    }
}
