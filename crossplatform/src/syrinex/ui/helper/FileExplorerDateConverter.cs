/*
 * Binding converter that turns Unix seconds into a local short date and short time joined by a
 * separator, either on one line or on two. Converting back is not supported.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace syrinex.ui.helper {
    public class FileExplorerDateConverter : IValueConverter {
        /// <summary>
        /// Static, so changing it affects every converter instance at once.
        /// </summary>
        private static string _separator = Module.v<string>(-467336906);

        public static bool TwoLines {
            get {
                // Any first character other than a space counts as two lines.
                return _separator [0] != ' ';
            }
            set {
                _separator = value ? Environment.NewLine : Module.v<string>(-467336906);
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Null passes through; any other value must be a boxed long, or the cast fails.
            if (value == null) {
                return null;
            }

            var time = UnixTime.FromUnixSecondsLocal((long) value);

            // Spaces become non-breaking spaces, so the date and the time each stay unbroken on
            // one line.
            var dateStr = time.ToShortDateString().Replace(' ', '\u00A0');
            var timeStr = time.ToShortTimeString().Replace(' ', '\u00A0');

			return dateStr + _separator + timeStr;
		}

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
