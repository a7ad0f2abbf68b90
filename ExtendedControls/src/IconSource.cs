/*
 * Holds the settings for drawing an icon from up to two font glyphs: size, font, character code,
 * font size, brush, rotation, shifts and where the second glyph sits. The constructor gives
 * starting values. Setting BasedOn to a non-null IconSource copies every plain property from it
 * once. Later edits to that source are not carried over. Values set before BasedOn are overwritten
 * by the copy, so per-icon changes must come after it.
 */
using System.Windows;
using System.Windows.Media;

namespace ExtendedControls
{
    public class IconSource : DependencyObject
    {
        /// <summary>
        /// FontFamily, FontFamily2 and HexCode2 stay null here, and Rotate and Rotate2 start at 0.
        /// </summary>
        public IconSource()
        {
            Height = 16;
            Width = 16;
            HexCode = "\uE83D";
            FontSize = 16;
            FontSize2 = 16;
            // ConvertFromString parses the ARGB hex text into a Color. Each brush gets its own
            // instance, so changing one does not change the other.
            Brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF404040"));
            Brush2 = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF404040"));
        }

        #region Size Properities

        /// <summary>
        /// These are plain CLR properties, so changing them raises no change notification.
        /// </summary>
        public double? Width { get; set; }

        public double? Height { get; set; }

        #endregion

        #region Icon Properties
        public double? WidthFixedAddedNumber { get; set; }

        /// <summary>
        /// Only code in this assembly can set this directly, though BasedOn copying also overwrites
        /// it.
        /// </summary>
        public double? HeightFixedAddedNumber { get; internal set; }

        public FontFamily FontFamily { get; set; }

        public FontFamily FontFamily2 { get; set; }

        public string HexCode { get; set; }

        public string HexCode2 { get; set; }

        public double? FontSizeFixedAddedNumber { get; set; }

        public double? FontSize2FixedAddedNumber { get; set; }

        public double? FontSize { get; set; }

        public double? FontSize2 { get; set; }

        public Brush Brush { get; set; }

        public Brush Brush2 { get; set; }

        public int Rotate { get; set; }

        public int Rotate2 { get; set; }

        public Icon2Position? Icon2Position { get; set; }

        public double? BackgroundExpand { get; set; }

        public double? HorizontalShift { get; set; }

        public double? VerticalShift { get; set; }

        public double? HorizontalShift2 { get; set; }

        public double? VerticalShift2 { get; set; }
        #endregion

        /// <summary>
        /// This is the only dependency property here. It binds two-way by default, and its change
        /// handler does the copying.
        /// </summary>
        public IconSource BasedOn { get { return (IconSource)GetValue(BasedOnProperty); } set { SetValue(BasedOnProperty, value); } }

        public static readonly DependencyProperty BasedOnProperty =
            DependencyProperty.Register("BasedOn", typeof(IconSource), typeof(IconSource),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, BasedOnPropertyChanged));

        private static void BasedOnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var iconSource = (IconSource)d;
            var basedOn = (IconSource)e.NewValue;

            // Clearing BasedOn leaves the previously copied values in place instead of restoring
            // the defaults.
            if (e.NewValue == null) return;

            iconSource.Width = basedOn.Width;
            iconSource.Height = basedOn.Height;
            iconSource.WidthFixedAddedNumber = basedOn.WidthFixedAddedNumber;
            iconSource.HeightFixedAddedNumber = basedOn.HeightFixedAddedNumber;
            iconSource.FontFamily = basedOn.FontFamily;
            iconSource.FontFamily2 = basedOn.FontFamily2;
            iconSource.HexCode = basedOn.HexCode;
            iconSource.HexCode2 = basedOn.HexCode2;
            iconSource.FontSizeFixedAddedNumber = basedOn.FontSizeFixedAddedNumber;
            iconSource.FontSize2FixedAddedNumber = basedOn.FontSize2FixedAddedNumber;
            iconSource.FontSize = basedOn.FontSize;
            iconSource.FontSize2 = basedOn.FontSize2;
            // Brushes and font families are copied by reference, so this icon and its base share
            // the same objects.
            iconSource.Brush = basedOn.Brush;
            iconSource.Brush2 = basedOn.Brush2;
            iconSource.Rotate = basedOn.Rotate;
            iconSource.Rotate2 = basedOn.Rotate2;
            iconSource.Icon2Position = basedOn.Icon2Position;
            iconSource.BackgroundExpand = basedOn.BackgroundExpand;
            iconSource.HorizontalShift = basedOn.HorizontalShift;
            iconSource.VerticalShift = basedOn.VerticalShift;
            iconSource.HorizontalShift2 = basedOn.HorizontalShift2;
            iconSource.VerticalShift2 = basedOn.VerticalShift2;
        }
    }
}
