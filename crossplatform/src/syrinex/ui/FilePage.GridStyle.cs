/*
 * Builds the view for one data grid column cell, a Grid holding a Label whose text and text color
 * each come from a multi-binding over two bound properties, with converters fetched by key through
 * FindResource. FindResource tries ExtraValues first, then application resources, and throws when
 * nothing matches. CustomDataGridStyle gives the Syncfusion data grid fixed styling: grid lines on
 * both axes, transparent header and record backgrounds, selection colors and embedded chevron sort
 * images.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using syrinex.ui.helper;
using syrinex.ui.style;
#nullable enable
namespace syrinex.ui
{
    public partial class FilePage : Grid, IFlagListener, IInitializable
    {
        private sealed partial class ColumnCellTemplate4
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal object BuildView()
            {
                var fontSize = ThemeStyles.DataFontSize;

                var textBinding = new MultiBinding();
                var textColorBinding = new MultiBinding();
                var label = new Label();
                var grid = new Grid();

                // Each call attaches a new NameScope, so every built cell keeps its own scope for
                // named elements.
                NameScope.SetNameScope(grid, new NameScope());

                label.SetValue(Label.FontSizeProperty, fontSize);
                label.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                label.SetValue(View.MarginProperty, new Thickness(10, 0, 0, 0));

                // Text depends on RefBg and BlueColor together, combined by the converter stored
                // under "ON_ICON"; a missing key makes FindResource throw before any binding is
                // attached.
                textBinding.Converter = (IMultiValueConverter)FindResource("ON_ICON");
                textBinding.Bindings.Add(new Binding("RefBg"));
                textBinding.Bindings.Add(new Binding("BlueColor"));
                label.SetBinding(Label.TextProperty, textBinding);

                // Text color combines Control2 and BlueColor through the "OFF_ICON" converter;
                // both paths resolve against the label's binding context.
                textColorBinding.Converter = (IMultiValueConverter)FindResource("OFF_ICON");
                textColorBinding.Bindings.Add(new Binding("Control2"));
                textColorBinding.Bindings.Add(new Binding("BlueColor"));
                label.SetBinding(Label.TextColorProperty, textColorBinding);

                grid.Children.Add(label);
                return grid;
            }

            /// <summary>
            /// Walks ExtraValues in order, checking a VisualElement's Resources or a bare
            /// ResourceDictionary, so earlier entries shadow later ones and application resources
            /// are only a fallback.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var parent in ExtraValues)
                {
                    if (parent is VisualElement element && element.Resources.TryGetValue(key, out var value))
                        return value;
                    if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out value))
                        return value;
                }

                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;

                // Raised with empty line info when no source holds the key, like a failed
                // StaticResource lookup.
                throw new XamlParseException($"StaticResource not found for key {key}", new XmlLineInfo());
            }
        }
    }

    public class CustomDataGridStyle : Syncfusion.SfDataGrid.XForms.DataGridStyle
    {
        public override Syncfusion.SfDataGrid.XForms.GridLinesVisibility GetGridLinesVisibility()
        {
            return Syncfusion.SfDataGrid.XForms.GridLinesVisibility.Both;
        }

        public override Color GetHeaderBackgroundColor()
        {
            return Color.Transparent;
        }

        public override Color GetRecordBackgroundColor()
        {
            return Color.Transparent;
        }

        /// <summary>
        /// Selected rows use the RGB channels held in UIConstants, paired with white text below.
        /// </summary>
        public override Color GetSelectionBackgroundColor()
        {
            return Color.FromRgb(UIConstants.SELECTED_ROW_BACKGROUND_COLOR_R,
                UIConstants.SELECTED_ROW_BACKGROUND_COLOR_G,
                UIConstants.SELECTED_ROW_BACKGROUND_COLOR_B);
        }

        public override Color GetSelectionForegroundColor()
        {
            return Color.White;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ImageSource GetHeaderSortIndicatorDown()
        {
            // Descending sort indicator, loaded from the embedded image name; the ascending one
            // uses the matching up chevron.
            return "img.chevron-circle-down.png".MakeImageSource();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ImageSource GetHeaderSortIndicatorUp()
        {
            return "img.chevron-circle-up.png".MakeImageSource();
        }
    }
}
