using System;
using System.Globalization;
using Xamarin.Forms;

namespace syrinex.ui.helper
{
    /// <summary>
    /// A length times the fraction given as the parameter, e.g. a width of 300 with "0.1" gives 30.
    /// </summary>
    public class PercentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (double)value * double.Parse(parameter.ToString(), CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
