/*
 * Two one-way WPF value converters. PhoneCanDeleteValueConverter gives true unless the item is a
 * custom phone. StringToBoolConverter gives true only for a non-empty string. Neither supports
 * ConvertBack.
 */
using System;

namespace Communicator
{
    public class PhoneCanDeleteValueConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A null value, or one that is not an IPhoneItem, throws here and falls to the
                // catch, so it counts as deletable (true).
                var item = (Models.IPhoneItem)value;
                return !item.IsCustomPhone;
            }
            catch (Exception)
            {
                return true;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    class StringToBoolConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A null string gives false, and so does any non-string value, through the catch.
                // For example, "abc" gives true and "" gives false.
                string s = (string)value;
                return !string.IsNullOrEmpty(s);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
