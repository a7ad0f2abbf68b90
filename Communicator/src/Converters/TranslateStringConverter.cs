/*
 * Shows a bound value in the user's language (StaticTranslations); values that are no text are
 * shown as they are.
 */
using Models;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Communicator.Converters
{
    public class TranslateStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string text ? StaticTranslations.Instance.Translate(text) : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
