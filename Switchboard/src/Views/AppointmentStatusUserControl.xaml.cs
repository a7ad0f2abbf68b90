/*
 * Sizes the ring of a circular status indicator: each time the control is resized, the ellipse's
 * stroke thickness is set in proportion to the control's width, and any failure is logged rather
 * than thrown.
 */
using GalaSoft.MvvmLight.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Switchboard.Views
{
    /// <summary>
    /// Interaction logic for AppointmentStatusUserControl.xaml
    /// </summary>
    public partial class AppointmentStatusUserControl : UserControl
    {
        public AppointmentStatusUserControl()
        {
            InitializeComponent();

            // Hooked after InitializeComponent, so the ellipse field already exists when the first
            // resize arrives.
            this.SizeChanged += IconStatusUserControl_SizeChanged;
        }

        private void IconStatusUserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // The stroke is one tenth of the Width property, so a Width of 40 gives a stroke
                // of 4.
                ellipse.StrokeThickness = this.Width / 10;
            }
            catch (System.Exception ex)
            {
                Helpers.Logger.LogError(ex, "IconStatusUserControl_SizeChanged(object sender, SizeChangedEventArgs e)");
            }
        }
    }
}
