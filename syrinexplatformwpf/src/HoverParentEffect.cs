/*
 * Highlights a parent container while the mouse is over the native control. On enter, the parent
 * given by the shared HoverParentEffect gets a menu-hover background from UIConstants, and on
 * leave it gets a transparent one. The effect is looked up again on every mouse event, so whatever
 * parent it holds at that moment is used.
 */
using syrinex.ui.helper;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Platform.WPF;

namespace syrinex.platform.wpf
{
    public class HoverParentEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            try
            {
                FrameworkElement ctrl = Control;
                ctrl.MouseEnter += Hover_MouseEnter;
                ctrl.MouseLeave += Hover_MouseLeave;
            }
            catch (Exception)
            {

            }
        }
        private void Hover_MouseEnter(object sender, MouseEventArgs e)
        {
            // OfType finds this effect even when other effects come before it in the list.
            syrinex.ui.helper.HoverParentEffect effect =
              Element.Effects.OfType<syrinex.ui.helper.HoverParentEffect>().FirstOrDefault();
            // With no matching effect, or no parent set, hovering changes nothing.
            if (effect != null && effect.parent != null)
            {
                effect.parent.Background = new SolidColorBrush(Color.FromRgb(
                  UIConstants.MENU_HOVER_BACKGROUND_R,
                  UIConstants.MENU_HOVER_BACKGROUND_G,
                  UIConstants.MENU_HOVER_BACKGROUND_B));
            }
        }

        private void Hover_MouseLeave(object sender, MouseEventArgs e)
        {
            syrinex.ui.helper.HoverParentEffect effect =
             Element.Effects.OfType<syrinex.ui.helper.HoverParentEffect>().FirstOrDefault();
            if (effect != null && effect.parent != null)
            {
                effect.parent.Background = new SolidColorBrush(Color.Transparent);
            }
        }
        protected override void OnDetached()
        {
        }
    }
}
