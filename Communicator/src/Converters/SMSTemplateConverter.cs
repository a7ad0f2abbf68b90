/*
 * Bundles the target phone at index 0 and the message template at index 1 into one
 * SMSTemplateParameter for a single binding value.
 */
using Models;
using Models.State;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Communicator.Converters
{
    public class SMSTemplateConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var result = new SMSTemplateParameter();
            // ToPhone is null unless index 0 is an IPhoneItem. Template is likewise null when
            // index 1 holds another type.
            result.ToPhone = (values[0] is IPhoneItem)?values[0] as IPhoneItem : null;
            result.Template = values[1] as MessageTemplate;


            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return new object[] { parameter, value };
        }
    }
}
