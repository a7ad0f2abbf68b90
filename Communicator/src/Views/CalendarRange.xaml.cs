/*
 * Draws the time grid that day columns sit over. A background canvas holds a grey time-label
 * strip, a 20-pixel header strip, an optional all-day band and one line per hour, and a foreground
 * canvas holds a red line at the current time. Vertical positions use GetYFromTime on the height
 * below the all-day band, shifted by ExtraSpace, the same mapping CalendarDay uses for events. It
 * also installs ShowCalendarEvent on the view model to open a CalendarEventInfoWindow for a
 * clicked rectangle. Both canvases are redrawn on size and DataContext changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ViewModels;
using ViewModels.Handlers;
using Models;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for CalendarRange.xaml
    /// </summary>
    public partial class CalendarRange : UserControl
    {
        private CalendarExtendedViewModel _viewModel;

        public CalendarRange()
        {
            this.SizeChanged += CalendarRange_SizeChanged;
            this.DataContextChanged += CalendarRange_DataContextChanged;
            this.InitializeComponent();
        }

        private void CalendarRange_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawBackground();
            DrawForground();
        }

        private void CalendarRange_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext is CalendarExtendedViewModel)
            {
                _viewModel = this.DataContext as CalendarExtendedViewModel;

                // Assignment replaces any earlier handler, so only the last CalendarRange to
                // receive this view model opens popups.
                _viewModel.ShowCalendarEventAction = ShowCalendarEvent;
            }

            // Drawing waits for layout; SizeChanged draws once the canvases have a size.
            if (background.ActualHeight > 0)
                DrawBackground();
            if (forground.ActualHeight > 0)
                DrawForground();
        }

        private void ShowCalendarEvent(Rectangle item)
        {
            // BeginInvoke queues the work on the UI thread without waiting, so the action may be
            // called from any thread.
            this.Dispatcher.BeginInvoke((Action)(() => 
            { 
                var info = new CalendarEventInfoWindow(item); 
                // The popup is owned by the containing window, and manual startup leaves
                // positioning to the popup's Loaded handler.
                info.Owner = Window.GetWindow(this);
                info.WindowStartupLocation = WindowStartupLocation.Manual;
                info.Topmost = true;
                info.ShowInTaskbar = false;
                info.Show();
            }));
        }

        private void DrawBackground()
        {
            // Nothing is drawn until a view model is set, since all positions come from it.
            if (_viewModel == null)
                return;
            background.Children.Clear();

            // A 50-wide strip on the left holds the time labels, and a 20-high strip across the
            // top matches the header offset used by CalendarDay.
            var lefttime = new Rectangle
            {
                Width = 50,
                Height = background.ActualHeight,
                Fill = new BrushConverter().ConvertFromString("#E0E0E0") as SolidColorBrush
            };
            background.Children.Add(lefttime);

            var day = new Rectangle
            {
                Width = background.ActualWidth,
                Height = 20,
                Fill = new BrushConverter().ConvertFromString("#E0E0E0") as SolidColorBrush
            };
            background.Children.Add(day);

            var line2 = new Line
            {
                X1 = 0,
                X2 = background.ActualWidth - 50,
                Y1 = 0,
                Y2 = 0,
                StrokeThickness = 1,
                Stroke = Brushes.Black
            };

            Canvas.SetLeft(line2, 50);
            Canvas.SetTop(line2, 20);
            background.Children.Add(line2);

            // The all-day band spans ExtraSpace below the header, so its lower line sits at
            // ExtraSpace + 20.
            if(_viewModel.ExtraSpace>0)
            {
                var line3 = new Line
                {
                    X1 = 0,
                    X2 = background.ActualWidth - 50,
                    Y1 = 0,
                    Y2 = 0,
                    StrokeThickness = 1,
                    Stroke = Brushes.Black
                };
                
                var alldaytext = new TextBlock
                {
                    Text = StaticTranslations.Instance.Translate("All day"),
                    Foreground = Brushes.Black,
                    Width = 50,
                    TextWrapping = TextWrapping.Wrap
                };

                Canvas.SetTop(line3, _viewModel.ExtraSpace + 20);
                Canvas.SetLeft(line3, 50);

                Canvas.SetTop(alldaytext, 20);
                Canvas.SetLeft(alldaytext, 4);
                background.Children.Add(alldaytext);

                background.Children.Add(line3);
            }

            // One line and label for each hour from 0 to 23. Each label is raised 8 units to sit
            // roughly centred on its line, and its time format follows the current culture.
            for (var i = 0; i < 24; i++)
            {
                var time = DateTime.Now.Date.AddHours(i);
                var y = _viewModel.GetYFromTime(time, background.ActualHeight - _viewModel.ExtraSpace) + _viewModel.ExtraSpace;
                var line = new Line
                {
                    X1 = 0,
                    X2 = background.ActualWidth - 50,
                    Y1 = 0,
                    Y2 = 0,
                    StrokeThickness = 1,
                    Stroke = Brushes.Black
                };
                var text = new TextBlock
                {
                    Text = time.ToShortTimeString(),
                    Foreground = Brushes.Black,
                    Width = 50,
                    TextWrapping = TextWrapping.Wrap
                };
                Canvas.SetTop(line, y);
                Canvas.SetLeft(line, 50);

                Canvas.SetTop(text, y - 8);
                Canvas.SetLeft(text, 4);
                background.Children.Add(text);
                background.Children.Add(line);
            }
        }

        private void DrawForground()
        {
            if (_viewModel == null)
                return;
            forground.Children.Clear();
            var line = new Line
            {
                X1 = 0,
                X2 = forground.ActualWidth,
                Stroke = Brushes.Red,
                StrokeThickness = 1,
            };
            // Uses the same mapping as the hour lines; the line is placed only when this method
            // runs, on a size or DataContext change.
            Canvas.SetTop(line, _viewModel.GetYFromTime(DateTime.Now, forground.ActualHeight-_viewModel.ExtraSpace) + _viewModel.ExtraSpace);

            forground.Children.Add(line);
        }

    }
}
