/*
 * Picks the style for contact list items from the communicator mode, a group item limit and the
 * employee's setting never to unfold contacts. Values arrive in a fixed order: mode, limit and
 * global properties, then the unfolded, folded and small unfolded styles at indexes 3 to 5.
 */
using Helpers;
using ViewModels.Globals;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Communicator.Converters
{
    class StyleConverter : IMultiValueConverter
    {

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // These defaults stand when a cast below throws. The error is logged, and any value
            // cast before the failure keeps its cast result.
            var mode = CommunicatorMode.Normal;
            var groupItemLimit = 0;
            var neverUnfoldContacts = false;

            try
            {
                mode = (CommunicatorMode)values[0];
                groupItemLimit = (int)values[1];

                var globals = values[2] as GlobalProperty;
                if (globals is not null &&
                    globals.CurrentContext is not null &&
                    globals.CurrentContext.CurrentSettings is not null &&
                    globals.CurrentContext.CurrentSettings.EmployeeSetting is not null)
                { 
                    // A null setting counts as false.
                    neverUnfoldContacts = globals.CurrentContext.CurrentSettings.EmployeeSetting.NeverUnfoldContacts ?? false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "StyleConverter - Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)");
            }

            var unfolded = values[3] as Style;
            var folded = values[4] as Style;

            var unfoldedSmall = values[5] as Style;

            // Normal mode gets the unfolded style, and every other mode gets the folded one.
            Style style = (mode == CommunicatorMode.Normal) ? unfolded : folded;
              
            // Search mode switches to the small unfolded style when contacts are never unfolded or
            // the limit exceeds 10. Example: Search with limit 12 gives unfoldedSmall, while Search
            // with limit 10 and the setting off gives folded.
            return ((neverUnfoldContacts || groupItemLimit > 10) && mode == CommunicatorMode.Search) ? unfoldedSmall : style;
        }

        public object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
