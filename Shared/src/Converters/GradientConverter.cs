/*
 * Value converter that turns a color string into a vertical two-stop brush. The brush runs from
 * the given color to a lightened copy of it taken from ColorHandler.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace Shared.Converters
{
    [ValueConversion(typeof(Color), typeof(LinearGradientBrush))]
    public class GradientConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or empty input is returned unchanged instead of being converted, so the binding
            // receives no brush.
            if (value == null || string.IsNullOrEmpty(value.ToString()))
            {
                return value;
            }

            var gradientBrush = new LinearGradientBrush();
            // Parses value.ToString(), so a color name or hex string works, and so does a Color,
            // whose ToString gives hex. An unparseable string throws here.
            var color = (Color)ColorConverter.ConvertFromString(value.ToString());
            gradientBrush.StartPoint = new System.Windows.Point(0.5, 0);
            // The end point lies below the bottom edge at 1.5. The bottom of the area therefore
            // shows the color two thirds of the way to the lighter stop.
            gradientBrush.EndPoint = new System.Windows.Point(0.5, 1.5);
            gradientBrush.GradientStops.Add(new GradientStop(color, 0));
            gradientBrush.GradientStops.Add(new GradientStop(ColorHandler.Instance.ConvertColor(color), 1));

            return gradientBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
