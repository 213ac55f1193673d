using System;
using System.Globalization;
using Xamarin.Forms;

namespace syrinex.ui.helper
{
    /// <summary>
    /// A row's size in bytes as the file list shows it (ObservableFileExplorerCollection.FormatFileSize); a folder,
    /// whose size is -1, shows none.
    /// </summary>
    public class FileExplorerSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            long size = (long)value;
            return size < 0 ? "" : ObservableFileExplorerCollection.FormatFileSize(size);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
