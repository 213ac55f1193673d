/*
 * Makes a CustomFrame act like a hover button. When the mouse enters the native Border, the
 * frame's DependentView gets the hover background from UIConstants, and when it leaves the
 * background goes back to transparent. The Border only supplies the mouse events; the colour
 * change happens on the dependent Xamarin view.
 */
using syrinex.ui.helper;
using System;
using System.Windows;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Platform.WPF;

[assembly: Xamarin.Forms.ExportEffect(typeof(syrinex.platform.wpf.FakeButtonEffect), "FakeButtonEffect")]

namespace syrinex.platform.wpf
{
    public class FakeButtonEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            try
            {
                // If the native control is not a Border, the cast throws and no hover handlers are
                // hooked.
                System.Windows.Controls.Border border = (System.Windows.Controls.Border)Control;
                border.MouseEnter += Hover_MouseEnter;
                border.MouseLeave += Hover_MouseLeave;
            }
            catch (Exception)
            {

            }
        }
        private void Hover_MouseEnter(object sender, MouseEventArgs e)
        {
            // Elements other than CustomFrame, or a frame with no DependentView, get no colour
            // change.
            if (Element is syrinex.ui.helper.CustomFrame)
            {
                View view = ((CustomFrame)Element).DependentView;
                if (view != null)
                {
                    view.BackgroundColor = Xamarin.Forms.Color.FromRgb(
                      UIConstants.FAKEBUTTON_HOVER_BACKGROUND_R,
                      UIConstants.FAKEBUTTON_HOVER_BACKGROUND_G,
                      UIConstants.FAKEBUTTON_HOVER_BACKGROUND_B);
                }
            }
        }

        private void Hover_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Element is syrinex.ui.helper.CustomFrame)
            {
                View view = ((CustomFrame)Element).DependentView;
                if (view != null)
                {
                    // Leaving sets Transparent rather than restoring the view's earlier colour.
                    view.BackgroundColor = Xamarin.Forms.Color.Transparent;
                }
            }
        }
        protected override void OnDetached()
        {
        }
    }
}
