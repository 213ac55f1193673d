/*
 * Shows a hand cursor while the mouse is over the native control and an arrow when it leaves, by
 * hooking MouseEnter and MouseLeave when the effect attaches.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shell;
using Xamarin.Forms.Platform.WPF;

[assembly: Xamarin.Forms.ExportEffect(typeof(syrinex.platform.wpf.CursorEffect), "CursorEffect")]

namespace syrinex.platform.wpf
{
    public class CursorEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            try
            {
                FrameworkElement ctrl = Control;
                ctrl.MouseEnter += Cursor_MouseEnter;
                ctrl.MouseLeave += Cursor_MouseLeave;
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// The sender is the control the handler was hooked to, so the cast to FrameworkElement
        /// holds.
        /// </summary>
        private void Cursor_MouseEnter(object sender, MouseEventArgs e)
        {
            ((FrameworkElement)sender).Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Leaving always sets Arrow, not whatever cursor the control had before.
        /// </summary>
        private void Cursor_MouseLeave(object sender, MouseEventArgs e)
        {
            ((FrameworkElement)sender).Cursor = System.Windows.Input.Cursors.Arrow;
        }
        protected override void OnDetached()
        {
        }
    }
}
