/*
 * Attached bindable bool property for marking a view as custom-focused, with default false and
 * one-way binding, read and written through static helpers.
 */
using Xamarin.Forms;


namespace syrinex.ui.helper
{
    public class BorderFrame
    {
        public static readonly BindableProperty IsCustomFocusedProperty =
              BindableProperty.Create(Module.ab<string>(1085673004), typeof(bool), typeof(BorderFrame), false, BindingMode.OneWay);

        public static bool GetIsCustomFocusedProperty(BindableObject view)
        {
            // Returns false on a view where the property was never set.
            return (bool)view.GetValue(IsCustomFocusedProperty);
        }

        public static void SetIsCustomFocusedProperty(BindableObject view, bool value)
        {
            view.SetValue(IsCustomFocusedProperty, value);
        }
    }
}
