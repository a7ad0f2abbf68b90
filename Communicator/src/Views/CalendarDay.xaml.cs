/*
 * Draws one day column of a calendar. It splits the calendar items in its DataContext into all-day
 * items and items that start or end inside the day chosen by DayOffset, then paints them as
 * clickable rectangles on a canvas. All-day items are stacked in a band of height ExtraSpace just
 * below a 20-pixel header. Timed items are placed vertically by the view model's GetYFromTime and
 * spread into side-by-side lanes by GetX and IsOverlapping. Filtering happens in
 * UserControl_DataContextChanged, which OffsetDays also calls after shifting DayOffset; drawing
 * happens there and on every size change, and each draw rebuilds the canvas from scratch.
 */
using Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ViewModels;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for CalendarDay.xaml
    /// </summary>
    public partial class CalendarDay : UserControl
    {
        private CalendarExtendedViewModel _viewModel;
        private List<ICalendarItem> _calendars;
        private List<ICalendarItem> _allDayItems;

        /// <summary>
        /// Midnight of the shown day, computed from the view model for this control's DayOffset; it
        /// is read fresh on every use, so it follows DayOffset changes but needs the view model to
        /// be set.
        /// </summary>
        private DateTime _selectedday => _viewModel.GetOffsetDate(DayOffset).Date;
        
        public CalendarDay()
        {
            // The handlers are attached before InitializeComponent, so a size or DataContext
            // change raised while the XAML loads is handled too.
            this.SizeChanged += CalendarDay_SizeChanged;
            this.DataContextChanged += UserControl_DataContextChanged;
            this.InitializeComponent();
        }

        private void CalendarDay_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.DrawCalendarEvents();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(this.DataContext is CalendarExtendedViewModel)
            {
                _viewModel = this.DataContext as CalendarExtendedViewModel;
                // Removing before adding keeps a single subscription when the same view model is
                // assigned again.
                _viewModel.OffsetDaysAction -= OffsetDays;
                _viewModel.OffsetDaysAction += OffsetDays;
            }

            if(this.DataContext is IEnumerable<ICalendarItem>)
            {
                // All-day items cover the whole day: they start at or before midnight and end at
                // or after the next midnight, e.g. 00:00 to 00:00 the day after.
                _allDayItems = 
                    (this.DataContext as IEnumerable<ICalendarItem>)
                    .Where(x => x.StartTime <= _selectedday && x.EndTime >= _selectedday.AddDays(1))
                    .OrderBy(x => x.StartTime)
                    .ToList();
                // Timed items start or end strictly inside the day, so an item starting exactly at
                // midnight is still caught by its end. An all-day item can do neither, so the two
                // lists never share an item.
                _calendars = 
                    (this.DataContext as IEnumerable<ICalendarItem>)
                    .Where(x =>
                    (x.StartTime > _selectedday && x.StartTime < _selectedday.AddDays(1)) ||//if the even starts on this day
                    (x.EndTime < _selectedday.AddDays(1) && x.EndTime > _selectedday))//if the event ends this day
                    .OrderBy(x => x.StartTime)
                    .ToList();
                // Passes the all-day count to the view model; DrawCalendarEvents divides
                // ExtraSpace by this count to get the height of each all-day row.
                _viewModel.NeedExtraSpace(_allDayItems.Count); 
            }
            
            // Before the first layout the canvas has no height, and SizeChanged does the drawing
            // later.
            if (canvas.ActualHeight > 0)
                this.DrawCalendarEvents();
        }
        
        private void DrawCalendarBackground()
        {
            var width = GetActualWidth(canvas);
            var height = GetActualHeight(canvas);
            
            // Only the column whose offset is zero gets a translucent grey fill.
            canvas.Background = (DayOffset == 0) ? new SolidColorBrush(Color.FromArgb(50,100,100,100)) : Brushes.Transparent;
            
            // Abbreviated weekday name in the current culture, drawn 5 units from the left without
            // wrapping.
            var text = new TextBlock
            {
                Text = _selectedday.ToString("ddd"),
                Foreground = Brushes.Black,
                Width = width,
                TextWrapping = TextWrapping.NoWrap
            };
            Canvas.SetLeft(text, 5);
            canvas.Children.Add(text);


            // A vertical line at x = 0 marks the column's left border over its full height.
            var line2 = new Line
            {
                X1 = 0,
                Y1 = 0,
                X2 = 0,
                Y2 = height,
                Stroke = Brushes.Black,
                StrokeThickness = 1
            };
            canvas.Children.Add(line2);
        }

        /// <summary>
        /// Stores the last non-zero width on the view model, so a draw before layout, when
        /// ActualWidth is 0, reuses it. For example, a width of 120 returns 119 now, and a later
        /// width of 0 returns the stored 120: live widths lose one pixel, stored ones do not.
        /// </summary>
        private double GetActualWidth(Canvas canvas)
        {
            _viewModel.WidthBackup = (canvas.ActualWidth != 0) ? canvas.ActualWidth : _viewModel.WidthBackup;
            return (canvas.ActualWidth == 0) ? _viewModel.WidthBackup : canvas.ActualWidth - 1;
        }

        /// <summary>
        /// Same fallback for height, without the one-pixel cut.
        /// </summary>
        private double GetActualHeight(Canvas canvas)
        {
            _viewModel.HeightBackup = (canvas.ActualHeight != 0) ? canvas.ActualHeight : _viewModel.HeightBackup;
            return (canvas.ActualHeight == 0) ? _viewModel.HeightBackup : canvas.ActualHeight;
        }

        /// <summary>
        /// Rebuilds the canvas in three steps. A dry run places the timed items one unit apart to
        /// count the lanes. Then the all-day items are drawn. Then the timed items are drawn in
        /// lanes scaled to the column width.
        /// </summary>
        private void DrawCalendarEvents()
        {
            var width = GetActualWidth(canvas);
            var height = GetActualHeight(canvas);

            int count = 1;
            int increment = 1;

            // Colours are chosen by employee ID when the selected contact is an employee, and with
            // -1 otherwise.
            var employee = _viewModel.SelectedContact?.IsEmployee == true ? _viewModel.SelectedContact as EmployeeElement : null;
            // Clearing first and then drawing the background keeps the background under the items,
            // since later children paint on top.
            canvas.Children.Clear();

            DrawCalendarBackground();
            var visuals = new List<VisualCalendar>();

            int counter = 1;

            // With increment 1, GetX returns the lane index itself, so counter becomes the number
            // of lanes; lanes 0, 1 and 0 give counter 2. The list is then cleared so the real pass
            // starts with no placed items.
            if (_calendars != null && _calendars.Any())
            {
                for (int i = 0; i < _calendars.Count; i++)
                {
                    var calendar = _calendars[i];
                    // Parts on other days are clipped to this day: the start to midnight and the
                    // end to 23.9 hours, which is 23:54. An item ending at the next midnight is
                    // therefore drawn to 23:54.
                    var start = (calendar.StartTime.Date != _selectedday) ? _selectedday : calendar.StartTime;
                    var end = (calendar.EndTime.Date != _selectedday) ? _selectedday.AddHours(23.9) : calendar.EndTime;

                    // Times are mapped into the height left below the all-day band and then
                    // shifted down by ExtraSpace; heighty is the start-to-end distance in that
                    // mapping.
                    int y = _viewModel.GetYFromTime(start, height - _viewModel.ExtraSpace) + _viewModel.ExtraSpace;
                    int heighty = _viewModel.GetYFromTime(end, height - _viewModel.ExtraSpace) - y + _viewModel.ExtraSpace;

                    visuals.Add(new VisualCalendar(GetX(y, heighty, visuals, increment), y, heighty));
                }

                if (visuals.Count > 0)
                {
                    counter = visuals.OrderByDescending(x => x.X).FirstOrDefault().X + 1;
                    visuals.Clear();
                }
            }

            if(_allDayItems != null && _allDayItems.Any())
            {
                // Each all-day row gets an equal share of ExtraSpace, and the rows are stacked
                // under the 20-pixel header.
                var itemHeight = _viewModel.ExtraSpace / _allDayItems.Count;
                for (int i = 0; i < _allDayItems.Count; i++)
                {
                    var calendar = _allDayItems[i];

                    var color = (SolidColorBrush) new BrushConverter().ConvertFrom(calendar.GetColour(employee?.ID ?? -1));
                    var yeMargin = i * itemHeight + 20;

                    // All-day items that have already ended fade to opacity 0.1.
                    var rectangle = new Rectangle
                    {
                        Width = width,
                        Height = itemHeight,
                        Fill = color,
                        Stroke = Brushes.White,
                        DataContext = calendar,
                        Opacity = (DateTime.Now> calendar.EndTime) ? 0.1 : 1
                    };
                    // The command parameter is the rectangle itself, which carries the item in its
                    // DataContext.
                    rectangle.InputBindings.Add(new MouseBinding(_viewModel.ShowCalendarEventCommand, new MouseGesture(MouseAction.LeftClick))
                    {
                        CommandParameter = rectangle
                    });

                    // The title ignores hit testing, so clicks on it reach the rectangle's mouse
                    // binding.
                    var text = new TextBlock
                    {
                        Text = calendar.Title,
                        Foreground = Brushes.White,
                        Width = width,
                        Height = itemHeight,
                        TextWrapping = TextWrapping.Wrap,
                        IsHitTestVisible = false
                    };

                    Canvas.SetTop(rectangle, yeMargin);
                    Canvas.SetTop(text, yeMargin);
                    Canvas.SetLeft(rectangle, 1);
                    Canvas.SetLeft(text, 1);

                    canvas.Children.Add(rectangle);
                    canvas.Children.Add(text);

                }
                
            }

            if (_calendars != null && _calendars.Any())
            {
                // The lane width is the width minus 10, divided by the lane count. Lanes then step
                // by half that plus 2, and with more than one lane each box is widened by that
                // step, so boxes overlap. For example, width 209 with 2 lanes gives count 99 and
                // increment 51, so the boxes are 150 wide at x 0 and 51; with 1 lane the box is
                // 199 wide.
                count = (int)((width - 10) / counter);
                increment = (int)(count / 2.0 ) +2;
                count = count + (counter > 1 ? increment : 0);

                for (int i = 0; i < _calendars.Count; i++)
                {
                    var calendar = _calendars[i];

                    var color = (SolidColorBrush)new BrushConverter().ConvertFrom(calendar.GetColour(employee?.ID ?? -1));

                    // Clipping and mapping match the dry run and placement comes in the same
                    // order, so lane k lands at x = k × increment and the lane count matches
                    // counter.
                    var start = (calendar.StartTime.Date != _selectedday) ? _selectedday : calendar.StartTime;
                    var end = (calendar.EndTime.Date != _selectedday)? _selectedday.AddHours(23.9) : calendar.EndTime;

                    int y = _viewModel.GetYFromTime(start, height - _viewModel.ExtraSpace) + _viewModel.ExtraSpace;
                    int heighty = _viewModel.GetYFromTime(end, height - _viewModel.ExtraSpace) - y + _viewModel.ExtraSpace;

                    int x = GetX(y, heighty, visuals, increment);

                    // Fading uses the clipped end, so an item that runs into the next day fades at
                    // 23:54.
                    var rectangle = new Rectangle
                    {
                        Width = count,
                        Height = heighty,
                        Fill = color,
                        Stroke = Brushes.White,
                        DataContext = calendar,
                        Opacity = (DateTime.Now > end) ? 0.3 : 1
                    };
                    rectangle.InputBindings.Add(new MouseBinding(_viewModel.ShowCalendarEventCommand, new MouseGesture(MouseAction.LeftClick))
                    {
                        CommandParameter = rectangle
                    });

                    var text = new TextBlock
                    {
                        Text = calendar.Title,
                        Foreground = Brushes.White,
                        Width = count,
                        Height = heighty,
                        TextWrapping = TextWrapping.Wrap,
                        IsHitTestVisible = false
                    };

                    // The item is drawn one unit right of x, clear of the left border line.
                    Canvas.SetLeft(rectangle, x + 1);
                    Canvas.SetTop(rectangle, y);
                    Canvas.SetLeft(text, x + 1);
                    Canvas.SetTop(text, y);

                    canvas.Children.Add(rectangle);
                    canvas.Children.Add(text);

                    // Recording each placed item lets GetX push later overlapping items to a
                    // further lane; items are sorted by start time, so earlier items take the
                    // lower lanes.
                    visuals.Add(new VisualCalendar(x, y, heighty));
                }
            }

            
        }
        
        /// <summary>
        /// Returns the first multiple of width at which the item overlaps none of the placed items
        /// sitting at that same x; with no placed items it returns 0.
        /// </summary>
        private int GetX(int y, int height, List<VisualCalendar> visuals, int width)
        {
            int x = 0;
            if (visuals.Count > 0)
            {
                while (visuals.Any(v => IsOverlapping(y, height, v.Y, v.Height, x, v.X)))
                {
                    x += width;
                }
            }

            return x;
        }

        /// <summary>
        /// Vertical overlap test with inclusive edges, applied only when x is equal. It is true if
        /// the first span's start or end lies inside the second span, or if the first span contains
        /// the second. Touching spans count: 100–150 against 150–180 overlaps, so back-to-back
        /// items go to separate lanes.
        /// </summary>
        private bool IsOverlapping(int y1, int height1, int y2, int height2, int x1, int x2)
        {
            var a = (y1 >= y2 && y1 <= y2 + height2);
            var b = (y1 + height1 >= y2 && y1 + height1 <= y2 + height2);
            var c = (y1 <= y2 && y1 + height1 >= y2 + height2);
            return (a || b || c) && x1 == x2;
        }

        /// <summary>
        /// Dispatcher.Invoke runs the shift on the UI thread and waits for it. Rerunning the
        /// DataContext handler, whose event args are ignored, refilters the items for the new day
        /// and redraws.
        /// </summary>
        private void OffsetDays(int offset)
        {
            this.Dispatcher.Invoke(() =>
            {
                DayOffset += offset;
                UserControl_DataContextChanged(this, new DependencyPropertyChangedEventArgs());
            });
        }

        /// <summary>
        /// Day shown, relative to the view model's offset date; the property binds two-way by
        /// default.
        /// </summary>
        public int DayOffset
        {
            get { return (int)GetValue(DayOffsetProperty); }
            set { SetValue(DayOffsetProperty, value); }
        }

        public static readonly DependencyProperty DayOffsetProperty =
            DependencyProperty.Register("DayOffset", typeof(int),
              typeof(CalendarDay),
              new FrameworkPropertyMetadata(0,
                 FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnDayOffsetChanged));

        /// <summary>
        /// Writes the new value back; it equals the current value, so WPF raises no further change
        /// and the callback does not loop.
        /// </summary>
        private static void OnDayOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = d as CalendarDay;
            obj.DayOffset = (int)e.NewValue;
        }

    }

    /// <summary>
    /// Layout record for a placed timed item (left x, top y and height), used for the lane search
    /// and for counting lanes.
    /// </summary>
    public class VisualCalendar
    {
        public VisualCalendar()
        {
            X = 0;
            Y = 0;
            Height = 0;
        }

        public VisualCalendar(int x, int y, int height)
        {
            X = x;
            Y = y;
            Height = height;
        }

        public int X { get; set; }
        public int Y { get; private set; }
        public int Height { get; private set; }
    }
}
