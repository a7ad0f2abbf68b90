/*
 * Shows a number of seconds (or a TimeSpan) as minutes and seconds, "m:ss"; an hour or more as
 * "h:mm:ss". Anything that is no number is shown as it is.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Communicator.Converters
{
    public class SecondsToMinutesStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TimeSpan time;
            if (value is TimeSpan span)
                time = span;
            else if (value != null && double.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds))
                time = TimeSpan.FromSeconds(Math.Round(seconds));
            else
                return value;
            string sign = time < TimeSpan.Zero ? "-" : "";
            time = time.Duration();
            return time.TotalHours >= 1
                ? $"{sign}{(int)time.TotalHours}:{time.Minutes:00}:{time.Seconds:00}"
                : $"{sign}{time.Minutes}:{time.Seconds:00}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
