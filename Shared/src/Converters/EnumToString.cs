/*
 * Multi-binding converter that turns a bound enum value into translated display text. The first
 * bound value is the enum. The second is an IGlobalProperty that supplies the description for that
 * enum type. The description is then passed through StaticTranslations.Instance.Translate.
 * Conversion only goes one way.
 */
using Helpers;
using Models;
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using ViewModels;
using ViewModels.Globals;
using ViewModels.Handlers;
using ViewModels.Messages;

namespace Shared.Converters
{
    public class EnumToString : IMultiValueConverter
    {
        public object Convert(object[] Multivalue, Type targetType, object parameter, CultureInfo culture)
        {
            // The order of the bindings matters: the enum must come first and the IGlobalProperty
            // second. A second value of any other type becomes null here.
            var value = Multivalue[0];
            var globalProperty = Multivalue[1] as IGlobalProperty;

            // Each branch tests for one known enum type and calls the generic GetDescription with
            // that type, and the first match wins. Any other type, including null, falls through
            // to an empty string. globalProperty is only dereferenced when the value matches a
            // listed type. A new enum needs its own branch here before it gets a description.
            string stringValue = (value is ForwardStateEnum) ? globalProperty.GetDescription<ForwardStateEnum>((ForwardStateEnum)value) :
                                 (value is EnumDuration) ? globalProperty.GetDescription<EnumDuration>((EnumDuration)value) :
                                 (value is EnumOnScheduleEnd) ? globalProperty.GetDescription<EnumOnScheduleEnd>((EnumOnScheduleEnd)value) :
                                 (value is EndTypeStateEnum) ? globalProperty.GetDescription<EndTypeStateEnum>((EndTypeStateEnum)value) :
                                 (value is StatePhoneActionEnum) ? globalProperty.GetDescription<StatePhoneActionEnum>((StatePhoneActionEnum)value) :
                                 (value is ClickFunctionsEnum) ? globalProperty.GetDescription<ClickFunctionsEnum>((ClickFunctionsEnum)value) :
                                 (value is ClickValueEnum) ? globalProperty.GetDescription<ClickValueEnum>((ClickValueEnum)value) :
                                 (value is CallTypeEnum) ? globalProperty.GetDescription<CallTypeEnum>((CallTypeEnum)value) :
                                 (value is EnumBusyLightBlinkingSpeed) ? globalProperty.GetDescription<EnumBusyLightBlinkingSpeed>((EnumBusyLightBlinkingSpeed)value) :
                                 (value is QueueStrategy) ? globalProperty.GetDescription<QueueStrategy>((QueueStrategy)value) :
                                 (value is EnumPhoneActions) ? globalProperty.GetDescription<EnumPhoneActions>((EnumPhoneActions)value) :
                                 (value is Tab) ? globalProperty.GetDescription<Tab>((Tab)value) : "";
            // The empty string produced for an unlisted type is also passed to Translate.
            return StaticTranslations.Instance.Translate(stringValue);
        }

        object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only, so a binding using this converter must not push values back.
            throw new NotSupportedException();
        }
    }
}
