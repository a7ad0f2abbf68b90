/*
 * Draws a round status icon and rescales its parts whenever the control is resized. The resize
 * handler derives the ring's stroke from the control's width and centres a horizontal bar inside
 * the ring. Any error during resizing is logged and not rethrown. Rendering hints are set once, at
 * initialization.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for IconStatusUserControl.xaml
    /// </summary>
    public partial class IconStatusUserControl : UserControl
    {
        public IconStatusUserControl()
        {
            InitializeComponent();
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                ellipse.StrokeThickness = this.Width / 10;

                dndRectangle.Height = this.Height / 5;
                // Example: Width 50 and Height 50 give a stroke of 5 and a bar 40 wide and 10
                // high, placed at top 20 and left 5, so the bar spans exactly between the ring's
                // inner edges.
                dndRectangle.Width = this.Width - ellipse.StrokeThickness * 2;
                dndRectangle.SetValue(Canvas.TopProperty, this.Height / 2 - dndRectangle.Height / 2);
                dndRectangle.SetValue(Canvas.LeftProperty, ellipse.StrokeThickness);
            }
            catch (Exception ex)
            {
                Helpers.Logger.LogError(ex, "UserControl_SizeChanged(object sender, SizeChangedEventArgs e)");
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            // These hints attach to this control and are inherited by its children. They are set
            // before the base call, so they are in place when Initialized handlers run.
            RenderOptions.SetEdgeMode(this, EdgeMode.Unspecified);
            RenderOptions.SetClearTypeHint(this, ClearTypeHint.Enabled);
            RenderOptions.SetCachingHint(this, CachingHint.Cache);
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.LowQuality);

            base.OnInitialized(e);
        }
    }
}
