/*
 * Turns a millisecond count into short text for WPF bindings; the conversion runs one way only.
 */
using System;
using System.Windows.Data;

namespace Profiler.NetworkBandwidth
{
    [ValueConversion(typeof(UInt32), typeof(string))]
    public class PrettyMillisecondConverter : IValueConverter
    {
        /// <summary>
        /// Zero gives "0", under 1000 gives whole milliseconds, and up to 120 seconds gives seconds
        /// with two decimals; anything longer is shown in minutes. For example, 1500 gives "1.50
        /// s", and 150000 is 150 s times the factor, shown as "2.50 m".
        /// </summary>
        public static string Convert(UInt32 milliseconds)
        {
            const double secondsToMinutes = 0.01666666666;
            const double minimumSecondsMeasurement = 120;

            if (milliseconds == 0)
            {
                return "0";
            }

            if (milliseconds < 1000)
            {
                return string.Format("{0} ms", milliseconds);
            }

            double seconds = 0.001 * milliseconds;
            if (seconds <= minimumSecondsMeasurement)
            {
                return string.Format("{0:0.00} s", seconds);
            }
            else
            {
                double minutes = seconds * secondsToMinutes;
                return string.Format("{0:0.00} m", minutes);
            }
        }

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a boxed UInt32, because the unboxing cast fails for any
            // other type.
            return Convert((UInt32)value);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
