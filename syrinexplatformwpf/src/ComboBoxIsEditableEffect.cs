/*
 * Copies the shared ComboBoxIsEditableEffect's IsEditable value onto the native WPF ComboBox when
 * the effect attaches; detaching does nothing.
 */
using System;
using System.Linq;
using Xamarin.Forms.Platform.WPF;
using System.Windows.Controls;

[assembly: Xamarin.Forms.ExportEffect(typeof(syrinex.platform.wpf.ComboBoxIsEditableEffect), "ComboBoxIsEditableEffect")]

namespace syrinex.platform.wpf
{
    public class ComboBoxIsEditableEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            try
            {
                // Only the first effect is read; if it is another type or Control is not a
                // ComboBox, the cast throws and the catch leaves IsEditable unchanged.
                syrinex.ui.helper.ComboBoxIsEditableEffect effect =
            (syrinex.ui.helper.ComboBoxIsEditableEffect)Element.Effects.FirstOrDefault();

                if (effect != null)
                {
                    var combobox = (ComboBox)Control;
                    combobox.IsEditable = effect.IsEditable;
                }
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
