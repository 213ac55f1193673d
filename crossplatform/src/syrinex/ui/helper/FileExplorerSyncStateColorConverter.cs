using System;
using System.Globalization;
using Xamarin.Forms;

namespace syrinex.ui.helper
{
    /// <summary>
    /// The colour of a row's sync state: a file in sync has the row text colour, any other state the sync text colour.
    /// </summary>
    public class FileExplorerSyncStateColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is SyncStateEnum state && state == SyncStateEnum.InSync)
                return Color.FromRgb(UIConstants.ROW_TEXT_COLOR_R, UIConstants.ROW_TEXT_COLOR_G, UIConstants.ROW_TEXT_COLOR_B);
            return Color.FromRgb(UIConstants.SYNC_TEXT_COLOR_R, UIConstants.SYNC_TEXT_COLOR_G, UIConstants.SYNC_TEXT_COLOR_B);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
