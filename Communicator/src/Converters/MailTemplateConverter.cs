/*
 * Bundles the phone item at index 0 and the message template at index 1 into one
 * MailPhoneParameter, so both travel as a single value.
 */
using Models;
using Models.State;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Communicator.Converters
{
    public class MailTemplateConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var result = new MailPhoneParameter();
            // Each as cast leaves its property null when the binding value is unset or of another
            // type, so the receiver must handle nulls.
            result.Phone = values[0] as IPhoneItem;
            result.Template = values[1] as MessageTemplate;


            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return new object[] { parameter, value };
        }
    }
}
