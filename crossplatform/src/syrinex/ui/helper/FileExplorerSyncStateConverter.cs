using System;
using System.Globalization;
using Xamarin.Forms;

namespace syrinex.ui.helper
{
    /// <summary>
    /// A row's sync state as text: the state's name (the states have no texts in the tree).
    /// </summary>
    public class FileExplorerSyncStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
