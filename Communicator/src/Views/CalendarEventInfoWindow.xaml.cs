/*
 * Shows a small popup window for a clicked calendar rectangle. Once loaded, it centres itself
 * horizontally on the rectangle and sits below it when it fits above the primary screen's bottom,
 * and above it otherwise. It draws a white balloon whose arrow points at the rectangle, and it
 * closes itself as soon as it is deactivated.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ViewModels;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for CalendarEventInfoWindow.xaml
    /// </summary>
    public partial class CalendarEventInfoWindow : Window
    {
        private Rectangle _rect;

        private CalendarExtendedViewModel _viewModel;
        private bool _arrowDown;
        private bool _isClosing;



        public CalendarEventInfoWindow(Rectangle rect)
        {
            _rect = rect;
            this.DataContextChanged += CalendarEventInfoWindow_DataContextChanged;
            this.Loaded += CalendarEventInfoWindow_Loaded;
            // The flag is set when a close is under way and not cancelled, so OnDeactivated does
            // not call Close again on a window that is already closing.
            this.Closing += (s, args) => _isClosing = !args.Cancel;
            this.InitializeComponent();
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            if (!_isClosing)
                CustomClose();
        }

        private void CalendarEventInfoWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // PointToScreen returns device pixels; TransformFromDevice converts them to the
            // device-independent units used by Left and Top.
            var point = _rect.PointToScreen(new Point(0, 0));
            point = PresentationSource.FromVisual(_rect).CompositionTarget.TransformFromDevice.Transform(point);
            // Both placements shift 10 units toward the rectangle, so the arrow overlaps its edge.
            var bottom = point.Y + _rect.ActualHeight - 10; //10 is the size of the arrow
            var top = point.Y - this.ActualHeight + 10;

            Left = point.X - (this.ActualWidth / 2) + (_rect.ActualWidth / 2);
            // The window goes below the rectangle if it fits, else above it if that stays on
            // screen, else at the rectangle's top. For example, with the rectangle at 950 and 40
            // high, a window 200 high and a screen 1080 high: 980 + 200 overflows, so Top is 950 −
            // 200 + 10 = 760.
            Top = bottom + this.ActualHeight < SystemParameters.PrimaryScreenHeight ? bottom : (top > 0)? top : point.Y;
            // Only the above placement gets a downward arrow; the fallback placement keeps the
            // upward one.
            _arrowDown = (Top == top);
            DrawBackground();
        }

        /// <summary>
        /// The body is 10 units shorter than the canvas, leaving room for a 20-by-10 triangle
        /// centred horizontally: below the body pointing down, or above it pointing up. The canvas
        /// is cleared first, so repeated calls do not stack shapes.
        /// </summary>
        private void DrawBackground()
        {
            canvas.Children.Clear();
            if(_arrowDown)
            {
                var fg = new Rectangle
                {
                    Width = canvas.ActualWidth,
                    Height = canvas.ActualHeight - 10,
                    Fill = Brushes.White
                };
                canvas.Children.Add(fg);

                var down = new Polygon
                {
                    Fill = Brushes.White,
                    Points = new PointCollection {
                                new Point(0,0),
                                new Point(20,0),
                                new Point(10,10)
                            }
                };
                Canvas.SetTop(down, canvas.ActualHeight - 10);
                Canvas.SetLeft(down, (canvas.ActualWidth / 2) - 10);
                canvas.Children.Add(down);
            }
            else
            {
                var fg = new Rectangle
                {
                    Width = canvas.ActualWidth,
                    Height = canvas.ActualHeight - 10,
                    Fill = Brushes.White
                };
                Canvas.SetTop(fg, 10);
                canvas.Children.Add(fg);

                var up = new Polygon
                {
                    Fill = Brushes.White,
                    Points = new PointCollection {
                                new Point(0,10),
                                new Point(20,10),
                                new Point(10,0)
                            }
                };
                Canvas.SetLeft(up, (canvas.ActualWidth / 2) - 10);
                canvas.Children.Add(up);
            }
        }

        private void CalendarEventInfoWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext is CalendarExtendedViewModel)
                _viewModel = this.DataContext as CalendarExtendedViewModel;
        }

        private void CustomClose()
        {
            this.Close();
        }
    }
}
