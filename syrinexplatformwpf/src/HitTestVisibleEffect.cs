/*
 * Marks the native control as hit-test visible inside a WindowChrome caption area. Clicks there
 * then reach the control instead of being taken as window dragging.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;
using Xamarin.Forms.Platform.WPF;

[assembly: Xamarin.Forms.ExportEffect(typeof(syrinex.platform.wpf.HitTestVisibleEffect), "HitTestVisibleEffect")]

namespace syrinex.platform.wpf
{
    public class HitTestVisibleEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            try
            {
                IInputElement ctrl = Control;
                WindowChrome.SetIsHitTestVisibleInChrome(ctrl, true);
            }
            catch (Exception)
            {

            }
        }
        protected override void OnDetached()
        {
        }
    }
}
