using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Shapes;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Models;
using ViewModels.Globals;
using ViewModels.Messages;

namespace ViewModels
{
    /// <summary>
    /// The extended calendar beside the main window: the appointments of one contact, drawn day by
    /// day from today + offset, with an all-day band above the hours.
    /// </summary>
    public class CalendarExtendedViewModel : ViewModelBase
    {
        public const int HeaderHeight = 20;
        public const int AllDayItemHeight = 20;

        private ObservableCollection<ICalendarItem> _calendars = new ObservableCollection<ICalendarItem>();
        private string _name;
        private IContactNode _selectedContact;
        private ICalendarItem _selectedCalendarEvent;
        private int _extraSpace, _offset;
        private bool _leftSide = true;
        private RelayCommand<object> _showCalendarEventCommand;
        private RelayCommand _nextDayCommand, _previousDayCommand, _todayCommand;

        public CalendarExtendedViewModel(IGlobalProperty globalProperty)
        {
            GlobalProperty = globalProperty;
            Messenger.Default.Register<CalendarExtendedSetCalendarMessage>(this, m => SetCalendar(m.Calendars, m.Name));
        }

        public IGlobalProperty GlobalProperty { get; set; }

        /// <summary>Set by the window: shows and activates it.</summary>
        public Func<bool> ActivateWindow { get; set; }

        /// <summary>Set by the range control: opens the info window of the clicked appointment.</summary>
        public Action<Rectangle> ShowCalendarEventAction { get; set; }

        /// <summary>Raised with the number of days every day control moves by.</summary>
        public event Action<int> OffsetDaysAction;

        public ObservableCollection<ICalendarItem> Calendars { get => _calendars; private set => Set(ref _calendars, value); }
        public string Name { get => _name; private set => Set(ref _name, value); }
        public IContactNode SelectedContact { get => _selectedContact; private set => Set(ref _selectedContact, value); }
        public ICalendarItem SelectedCalendarEvent { get => _selectedCalendarEvent; private set => Set(ref _selectedCalendarEvent, value); }

        /// <summary>True: the window stands right of the window it is attached to.</summary>
        public bool LeftSide { get => _leftSide; set => Set(ref _leftSide, value); }

        /// <summary>Height of the all-day band under the day header.</summary>
        public int ExtraSpace { get => _extraSpace; private set => Set(ref _extraSpace, value); }

        public double WidthBackup { get; set; }
        public double HeightBackup { get; set; }

        public RelayCommand<object> ShowCalendarEventCommand => _showCalendarEventCommand ??= new RelayCommand<object>(ShowCalendarEvent);
        public RelayCommand NextDayCommand => _nextDayCommand ??= new RelayCommand(() => OffsetDays(1));
        public RelayCommand PreviousDayCommand => _previousDayCommand ??= new RelayCommand(() => OffsetDays(-1));
        public RelayCommand TodayCommand => _todayCommand ??= new RelayCommand(() => OffsetDays(-_offset));

        public void SetCalendar(ObservableCollection<ICalendarItem> calendars, string name)
        {
            calendars ??= new ObservableCollection<ICalendarItem>();
            SelectedContact = GlobalProperty.CurrentContext.DataContext.ContactElements.Snapshot()
                .FirstOrDefault(c => c.PhonesAllMine.Any(p => p.Calendars != null && calendars.Any(p.Calendars.Contains)))
                ?? GlobalProperty.CurrentContext.DataContext.ContactElements.Snapshot().FirstOrDefault(c => c.Name == name);
            Name = name;
            ExtraSpace = 0;
            Calendars = calendars;
            DispatcherHelper.CheckBeginInvokeOnUI(() => ActivateWindow?.Invoke());
        }

        /// <summary>The day shown at the offset from today.</summary>
        public DateTime GetOffsetDate(int offset) => DateTime.Today.AddDays(offset);

        /// <summary>The y of a time of day in a day column of the given height, below the day header.</summary>
        public int GetYFromTime(DateTime time, double height)
        {
            return (int)(HeaderHeight + Math.Max(0, height - HeaderHeight) * time.TimeOfDay.TotalMinutes / (24 * 60));
        }

        /// <summary>Widens the all-day band so that a day with that many all-day appointments fits.</summary>
        public void NeedExtraSpace(int allDayItems)
        {
            var needed = allDayItems * AllDayItemHeight;
            if (needed > ExtraSpace) ExtraSpace = needed;
        }

        public void OffsetDays(int days)
        {
            if (days == 0) return;
            _offset += days;
            ExtraSpace = 0;
            OffsetDaysAction?.Invoke(days);
        }

        private void ShowCalendarEvent(object parameter)
        {
            if (parameter is not Rectangle rectangle) return;
            SelectedCalendarEvent = rectangle.DataContext as ICalendarItem;
            ShowCalendarEventAction?.Invoke(rectangle);
        }
    }
}
