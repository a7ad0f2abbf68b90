/*
 * Scales the drawing inside the status icon to the control's size. Whenever the size changes, the
 * ellipse outline and the bar across it are resized and repositioned from the current Width and
 * Height, and any failure is logged rather than thrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Switchboard.Views
{
    /// <summary>
    /// Interaction logic for IconStatusUserControl.xaml
    /// </summary>
    public partial class IconStatusUserControl : UserControl
    {
        public IconStatusUserControl()
        {
            InitializeComponent();
            // Removing the handler before adding it keeps exactly one subscription.
            this.SizeChanged -= IconStatusUserControl_SizeChanged;
            this.SizeChanged += IconStatusUserControl_SizeChanged;
        }

        void IconStatusUserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // Example: Width 20 and Height 20 give a stroke of 2 and a bar 4 high and 16 wide,
                // placed at top 8 and left 2, so the bar sits centred inside the ring.
                ellipse.StrokeThickness = this.Width / 10;
                dndRectangle.Height = this.Height / 5;
                dndRectangle.Width = this.Width - ellipse.StrokeThickness * 2;
                dndRectangle.SetValue(Canvas.TopProperty, (this.Height / 2) - (dndRectangle.Height / 2));
                dndRectangle.SetValue(Canvas.LeftProperty, ellipse.StrokeThickness);
            }

            catch (Exception ex)
            {
                Helpers.Logger.LogError(ex, "IconStatusUserControl_SizeChanged(object sender, SizeChangedEventArgs e)");
            }

        }

    }
}
