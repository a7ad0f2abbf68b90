/*
 * Draws a compact availability strip of about five hours for the phone item in DataContext. The
 * constructor builds a grid of 20 equal columns, and each DataContext change triggers RefreshView.
 * RefreshView writes hour labels, selects calendar items overlapping the window, removes
 * duplicates by ID, orders them and asks CreateCalendarItem to place one styled Border per item
 * across the columns its time span covers. Borders are tracked in _calendarBorders so the next
 * refresh removes exactly those. The window is recomputed from DateTime.Now on each refresh,
 * shifted 30 minutes earlier than the labelled hours, and errors are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Models;
using Models.Interfaces;
using Helpers;
using Communicator.Services.DTO;

namespace Communicator
{
    /// <summary>
    /// Interaction logic for CalendarControl.xaml
    /// </summary>
    public partial class CalendarControl : UserControl
    {
        /// <summary>
        /// Column count shared by the grid builder, the minutes-per-column division and the span
        /// clamp; changing it affects all three.
        /// </summary>
        static int _columns = 20;

        /// <summary>
        /// Holds only borders added by CreateCalendarItem, so clearing it removes the calendar bars
        /// and leaves any other MainGrid children in place.
        /// </summary>
        private readonly List<Border> _calendarBorders = new List<Border>();

        public CalendarControl()
        {
            // Must precede CreateGrid because MainGrid is only assigned while the XAML is loaded.
            InitializeComponent();

            CreateGrid();

            // The view redraws only when DataContext changes; nothing here refreshes it as time
            // passes, so the window moves only when RefreshView is called again.
            DataContextChanged += CalendarControl_DataContextChanged;
        }

        private void CalendarControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RefreshView();
        }

        /// <summary>
        /// Start of the hour before now; at 10:20 this is 09:00.
        /// </summary>
        DateTime CalendarStartTime
        {
            get
            {
                DateTime currentTime = DateTime.Now.AddHours(-1);
                return new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, 0, 0);
            } 
        }

        /// <summary>
        /// Last second of the hour three hours ahead; at 10:20 this is 13:59:59, giving a window
        /// just under five hours from CalendarStartTime.
        /// </summary>
        DateTime CalendarEndTime
        {
            get
            {
                DateTime currentTime = DateTime.Now.AddHours(3);
                return new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, 59, 59);
            } 
        }

        private void CreateGrid()
        {
            MainGrid.ColumnDefinitions.Clear();

            for (int i = 0; i < _columns; i++)
            {
                ColumnDefinition columnDefinition = new ColumnDefinition();
                columnDefinition.Width = new GridLength(1, GridUnitType.Star);

                MainGrid.ColumnDefinitions.Add(columnDefinition);
            }
        }

        public void RefreshView()
        {
            try
            {
                IPhoneItem phoneItem = this.DataContext as IPhoneItem;

                // Returns without touching Visibility or existing borders, so whatever was drawn
                // last stays as it was.
                if(phoneItem == null || phoneItem.Calendars == null)
                {
                    return;
                }

                UpdateTimeTextBlock();

                // Worked example at 10:20: the drawn window runs from 08:30 to 13:29:59, which
                // GetColumnsMinutes turns into 15 minutes per column.
                DateTime starttimeCalendar = this.CalendarStartTime.AddMinutes(-30);
                DateTime endtimeCalendar = this.CalendarEndTime.AddMinutes(-30);

                int minutesColumn = GetColumnsMinutes(starttimeCalendar, endtimeCalendar);

                bool visible = false;

                var calendars = GetCurrentCalendarItems(phoneItem);

                // Keeps the first occurrence of each ID; since the input is ordered by StartTime,
                // the earliest-starting duplicate wins. The later OrderBy keeps the duration order
                // for equal start times because LINQ's OrderBy is a stable sort.
                var uniqueCalendarItems = calendars.GroupBy(x => x.ID)
                                                   .Select(y => y.First());

                //Order by StartTime, items with the same start time by longest duration first
                List<ICalendarItem> orederedCalendars = uniqueCalendarItems.Select(e => e).OrderByDescending(e => e.EndTime - e.StartTime).OrderBy(e => e.StartTime).ToList();

                // Old bars are removed before drawing, so bars from a previous DataContext never
                // remain beside new ones.
                foreach (Border oldBorder in _calendarBorders)
                {
                    MainGrid.Children.Remove(oldBorder);
                }
                _calendarBorders.Clear();

                foreach (CalendarItem calendar in orederedCalendars)
                {
                    CreateCalendarItem(calendar, starttimeCalendar, endtimeCalendar, minutesColumn, orederedCalendars);

                    visible = true;
                }

                // Collapses the whole control when no item falls in the window.
                Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Helpers.Logger.LogError(ex);
            }
        }

        private void CreateCalendarItem(ICalendarItem calendar, DateTime starttimeCalendar, DateTime endtimeCalendar, int minutesColumn, List<ICalendarItem> items)
        {
            try
            {
                Border border = new System.Windows.Controls.Border();

                if (calendar.EventStatus == CalendarEventStatus.Busy)
                    border.Style = this.FindResource("CalendarItemBorderStyle") as Style;
                else
                    border.Style = this.FindResource("CalendarItemBorderAvailableStyle") as Style;

                //Put calendar in calendari tooltip

                string tooltipText = calendar.ToString();

                // Collects the other items overlapping this one for the tooltip: e overlaps when
                // it ends after this item starts and starts before it ends, and the extra equality
                // clauses admit zero-length items sharing the same start time, which the strict
                // comparisons alone would exclude.
                var calendarItemMatch = items.Where(e => (e.StartTime == calendar.StartTime && e.StartTime == e.EndTime || e.EndTime > calendar.StartTime) &&
                                           (calendar.StartTime == e.StartTime && calendar.StartTime == calendar.EndTime || e.StartTime < calendar.EndTime) &&
                                           e.ID != calendar.ID);

                foreach (ICalendarItem calenderItem in calendarItemMatch)
                {
                    tooltipText += "\n" + calenderItem.ToString();
                }

                border.ToolTip = tooltipText;

                int columnIndex = 0;
                // Items starting before the window get column 0; with 15-minute columns, an item
                // at 09:00 gives 30 / 15 = column 2.
                if (calendar.StartTime > starttimeCalendar)
                {
                    columnIndex = (int)Math.Round((calendar.StartTime - starttimeCalendar).TotalMinutes / minutesColumn, 0);
                }

                int columnSpan = 0;
                // Items running past the window fill to the last column; otherwise the end is
                // rounded to a column boundary, so an end at 10:00 gives 90 / 15 = 6, minus index
                // 2, a span of 4.
                if (calendar.EndTime > endtimeCalendar)
                {
                    columnSpan = _columns - columnIndex;
                }
                else
                {
                    columnSpan = (int)Math.Round((calendar.EndTime - starttimeCalendar).TotalMinutes / minutesColumn, 0) - columnIndex;
                }

                Grid.SetColumn(border, columnIndex);

                // A zero or negative span, as for a short item rounding to its own start column,
                // leaves the default span of one column.
                if (columnSpan > 0)
                {
                    Grid.SetColumnSpan(border, columnSpan);
                }

                MainGrid.Children.Add(border);
                _calendarBorders.Add(border);
                
            }
            catch (Exception ex)
            {
                // A failure on one item is logged, and RefreshView still draws the remaining
                // items.
                Helpers.Logger.LogError(ex);
            }
        }

        private IEnumerable<ICalendarItem> GetCurrentCalendarItems(IPhoneItem phoneItem)
        {
            DateTime starttime = this.CalendarStartTime.AddMinutes(-30);
            DateTime endtime = this.CalendarEndTime.AddMinutes(-30);

            // Keeps items that start inside the window, end inside it, or cover it entirely, using
            // the same 30-minute-shifted bounds as RefreshView.
            return phoneItem.Calendars.Cast<CalendarItem>().OrderBy(x => x.StartTime).Where(c =>
                (c.StartTime >= starttime && c.StartTime <= endtime) ||
                (c.EndTime >= starttime && c.EndTime <= endtime) ||
                (c.StartTime < starttime && c.EndTime > endtime));
        }

        private int GetColumnsMinutes(DateTime startTimeCalender, DateTime endTimeCalender)
        {
            // Adds one minute because the window ends at :59:59; 299 whole minutes + 1 = 300, and
            // 300 / 20 = 15. Integer division drops any remainder.
            int calendarMinutes = ((int)(endTimeCalender - startTimeCalender).TotalMinutes) + 1;

            return calendarMinutes / _columns;
        }

        private void UpdateTimeTextBlock()
        {
            // Labels show the five whole hours from CalendarStartTime, 09:00 to 13:00 at 10:20;
            // {0:00} pads single-digit hours to two digits.
            lbl1.Text = String.Format("{0:00}:00", CalendarStartTime.Hour);
            lbl2.Text = String.Format("{0:00}:00", CalendarStartTime.AddHours(1).Hour);
            lbl3.Text = String.Format("{0:00}:00", CalendarStartTime.AddHours(2).Hour);
            lbl4.Text = String.Format("{0:00}:00", CalendarStartTime.AddHours(3).Hour);
            lbl5.Text = String.Format("{0:00}:00", CalendarStartTime.AddHours(4).Hour);
        }
    }
}
