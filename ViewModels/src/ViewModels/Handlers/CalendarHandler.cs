/*
 * Keeps contact calendars current and hands out display colours per employee. Start clears old
 * state and listens to the data context's loading progress. Once contacts and history events are
 * both loaded, it fetches calendars and starts a one-minute timer. Each tick refreshes every
 * contact's calendars and announces each contact with a CalendarUpdateMessage, but a new fetch
 * through the communicator only happens once the time held in _lastUpdate has passed. The colour
 * position for each employee lives in _employeeIndex, and every contact refresh resets it, so
 * colour cycling starts over after each refresh.
 */
using Models.Overview;
using GalaSoft.MvvmLight.Messaging;
using Helpers;
using Models;
using Models.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using ViewModels.Globals;
using ViewModels.Messages;
using ViewModels.Messages.Calendar;

namespace ViewModels.Handlers
{
    public class CalendarHandler : ICalendarHandler
    {

        private Timer _calenderTimer;
        /// <summary>
        /// Set by StartCalenderTimer and cleared by StopCalendarTimer; it stops the
        /// loading-progress handler from starting a second timer.
        /// </summary>
        private bool _timerRunning;
        /// <summary>
        /// Palette of hex colour strings. Only the keys are used, and their enumeration order, read
        /// through ElementAt, gives each colour its index.
        /// </summary>
        private Dictionary<string, int> _colours;
        /// <summary>
        /// Next palette index for each employee ID. GetUnusedColour fills it on demand and
        /// UpdateCalendarContacts empties it.
        /// </summary>
        private Dictionary<int, int> _employeeIndex;
        /// <summary>
        /// Highest palette index, used as the exclusive upper bound for the seeded start index, so
        /// a first pick never lands on the last entry.
        /// </summary>
        private int _colourCount;
        private IUserSettings _settings;
        private IGlobalProperty _globalProperty;
        /// <summary>
        /// Earliest time the next communicator fetch may run. Start sets it to now so the first
        /// UpdateCalendar fetches, and each fetch moves it five minutes ahead.
        /// </summary>
        DateTime _lastUpdate;

        public CalendarHandler(IGlobalProperty globalProperty, IUserSettings settings)
        {
            _timerRunning = false;
            _settings = settings;
            _globalProperty = globalProperty;
            _colours = new Dictionary<string, int>();
            _colours.Add("#3949AB", 0);
            _colours.Add("#5E35B1", 0);
            _colours.Add("#BF360C", 0);
            _colours.Add("#A1887F", 0);
            _colours.Add("#263238", 0);
            _colours.Add("#303F9F", 0);
            _colours.Add("#006064", 0);
            _colours.Add("#558B2F", 0);
            _colours.Add("#0091EA", 0);
            _colours.Add("#9575CD", 0);
            _colours.Add("#E64A19", 0);
            _colours.Add("#D32F2F", 0);
            _colours.Add("#E65100", 0);
            _colours.Add("#00695C", 0);
            _colours.Add("#D81B60", 0);
            _colours.Add("#536DFE", 0);
            _colours.Add("#EF5350", 0);
            _colours.Add("#5C6BC0", 0);
            _colours.Add("#C2185B", 0);
            _colours.Add("#D500F9", 0);
            _colours.Add("#D50000", 0);
            _colours.Add("#78909C", 0);
            _colours.Add("#8D6E63", 0);
            _colours.Add("#1A237E", 0);
            _colours.Add("#6200EA", 0);
            _colours.Add("#212121", 0);
            _colours.Add("#00796B", 0);
            _colours.Add("#AA00FF", 0);
            _colours.Add("#1B5E20", 0);
            _colours.Add("#0277BD", 0);
            _colours.Add("#AB47BC", 0);
            _colours.Add("#757575", 0);
            _colours.Add("#4A148C", 0);
            _colours.Add("#33691E", 0);
            _colours.Add("#7E57C2", 0);
            _colours.Add("#3F51B5", 0);
            _colours.Add("#9C27B0", 0);
            _colours.Add("#004D40", 0);
            _colours.Add("#8E24AA", 0);
            _colours.Add("#E040FB", 0);
            _colours.Add("#FF4081", 0);
            _colours.Add("#6A1B9A", 0);
            _colours.Add("#651FFF", 0);
            _colours.Add("#3E2723", 0);
            _colours.Add("#795548", 0);
            _colours.Add("#7986CB", 0);
            _colours.Add("#2979FF", 0);
            _colours.Add("#7B1FA2", 0);
            _colours.Add("#AD1457", 0);
            _colours.Add("#616161", 0);
            _colours.Add("#FF5252", 0);
            _colours.Add("#424242", 0);
            _colours.Add("#E53935", 0);
            _colours.Add("#7C4DFF", 0);
            _colours.Add("#673AB7", 0);
            _colours.Add("#827717", 0);
            _colours.Add("#512DA8", 0);
            _colours.Add("#283593", 0);
            _colours.Add("#EC407A", 0);
            _colours.Add("#6D4C41", 0);
            _colours.Add("#311B92", 0);
            _colours.Add("#F50057", 0);
            _colours.Add("#4E342E", 0);
            _colours.Add("#00838F", 0);
            _colours.Add("#01579B", 0);
            _colours.Add("#0288D1", 0);
            _colours.Add("#880E4F", 0);
            _colours.Add("#BA68C8", 0);
            _colours.Add("#DD2C00", 0);
            _colours.Add("#1565C0", 0);
            _colours.Add("#304FFE", 0);
            _colours.Add("#F4511E", 0);
            _colours.Add("#4527A0", 0);
            _colours.Add("#0097A7", 0);
            _colours.Add("#2E7D32", 0);
            _colours.Add("#00897B", 0);
            _colours.Add("#3D5AFE", 0);
            _colours.Add("#FF3D00", 0);
            _colours.Add("#FF1744", 0);
            _colours.Add("#607D8B", 0);
            _colours.Add("#009688", 0);
            _colours.Add("#2962FF", 0);
            _colours.Add("#1E88E5", 0);
            _colours.Add("#B71C1C", 0);
            _colours.Add("#448AFF", 0);
            _colours.Add("#388E3C", 0);
            _colours.Add("#5D4037", 0);
            _colours.Add("#F44336", 0);
            _colours.Add("#D84315", 0);
            _colours.Add("#C51162", 0);
            _colours.Add("#37474F", 0);
            _colours.Add("#C62828", 0);
            _colours.Add("#E91E63", 0);
            _colours.Add("#0D47A1", 0);
            _colours.Add("#455A64", 0);
            _colours.Add("#546E7A", 0);
            _colours.Add("#43A047", 0);
            _colours.Add("#1976D2", 0);
            _colourCount = _colours.Count - 1;
            _employeeIndex = new Dictionary<int, int>();
        }

        public IUserSettings Settings
        {
            get
            {
                return _settings;
            }
        }
        public IGlobalProperty GlobalProperty
        {
            get
            {
                return _globalProperty;
            }
        }

        /// <summary>
        /// Resolved through the current context on every access, so it follows whatever context
        /// GlobalProperty holds at that moment.
        /// </summary>
        public IDataContext DataContext
        {
            get
            {
               return GlobalProperty.CurrentContext.DataContext;
            }
        }

        /// <summary>
        /// After a fetch in UpdateCalendar this holds the time the next fetch becomes due, not the
        /// time the last one ran.
        /// </summary>
        public DateTime LastUpdate
        {
            get
            {
                return _lastUpdate;
            }
        }

        /// <summary>
        /// Returns a palette colour for the employee and advances that employee's position, so
        /// repeated calls walk through the palette in order and wrap around. For example, with N
        /// colours and a stored index of N-1, the call returns the last colour and stores 0 for the
        /// next call.
        /// </summary>
        public string GetUnusedColour(int employeeID)
        {
            string colour;

            try
            {
                int index;
                // The first request for an ID seeds Random with that ID, so the same ID gets the
                // same starting colour each time the map is reset.
                if (!_employeeIndex.TryGetValue(employeeID, out index))
                {
                    //Generate a random number here for the intial colour color and keep incremating this value after that.
                    Random r = new Random(employeeID);
                    index = r.Next(0, _colourCount);
                    _employeeIndex.Add(employeeID, index);
                }
                // Stores the following position before reading the current one; the modulo wraps
                // it back to 0 after the last entry.
                _employeeIndex[employeeID] = (index + 1) % _colours.Count;
                var item = _colours.ElementAt(index);
                colour = item.Key;
             
            }
            catch(Exception ex)
            {
                // Any exception while picking falls back to a fixed black value.
                colour = "#000000";
            }
            
            return colour;
        }

        public void Start()
        {
            // Clears calendar items and stops any running timer before subscribing, so a restart
            // begins from an empty state.
            Dispose();
            DataContext.LoadingProgressChangedEvent += DataContext_LoadingProgressChangedEvent;
            // Makes the next fetch due at once, so the first UpdateCalendar call goes to the
            // communicator.
            _lastUpdate = DateTime.Now;
         }

        private void DataContext_LoadingProgressChangedEvent(int oldValue, int newValue, List<LoadableData> loadedData)
        {
            // Waits until both contacts and history events are loaded; _timerRunning keeps later
            // progress events from restarting the cycle.
            if (loadedData.Contains(LoadableData.ContactElements) && loadedData.Contains(LoadableData.HistoryEvents) && !_timerRunning)
            {
                // This call and the immediate UpdateCalendar inside StartCalenderTimer both fetch,
                // because _lastUpdate is still due at this point.
                GetCalendars();
                StartCalenderTimer();
            }
        }

        public void Dispose()
        {
            DataContext.CalendarItems.Clear();
            StopCalendarTimer();
        }

        private void StartCalenderTimer()
        {
            // Stops a leftover timer before its reference is overwritten below.
            if (_calenderTimer != null)
            {
                _calenderTimer.Stop();
            }
            // Runs one update at once, so contacts refresh without waiting for the first
            // one-minute tick.
            UpdateCalendar();
            _calenderTimer = new Timer(TimeSpan.FromMinutes(1).TotalMilliseconds);
            _calenderTimer.Elapsed += CalenderTimer_Elapsed;
            _calenderTimer.Start();
            _timerRunning = true;
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so these updates run off the
        /// thread that started the timer.
        /// </summary>
        private void CalenderTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            UpdateCalendar();
            MemoryHelper.ForceGCcollect();
        }
        private void UpdateCalendar()
        {
            try
            {
                // Trace: after a fetch at 10:00 this holds 10:05. Ticks at 10:01 through 10:04
                // only refresh contacts, and the first tick at or after 10:05 fetches again.
                if (_lastUpdate <= DateTime.Now)
                {
                    GetCalendars();
                    _lastUpdate = DateTime.Now.AddMinutes(5);
                }
                // Contacts are refreshed on every tick, even when no fetch is due.
                UpdateCalendarContacts();
            }
            catch(Exception ex)
            {
                Logger.LogError(ex);
            }

        }

        private void StopCalendarTimer()
        {
            if (_calenderTimer != null)
            {
                _calenderTimer.Stop();
                _calenderTimer.Dispose();
                _calenderTimer = null;
                // _timerRunning is reset only when a timer existed.
                _timerRunning = false;
            }
        }
        private void GetCalendars()
        {
            // The fetch runs on a pool thread and is not awaited, so the caller returns before the
            // communicator answers.
            Task.Run(() =>
            {
                var waitTask = GlobalProperty.CurrentContext.CommunicatorHandler.GetCalendars();
                waitTask.Wait();
                // Contacts are refreshed only when the communicator reports success; a false
                // result leaves them unchanged.
                if (waitTask.Result)
                {
                    UpdateCalendarContacts();
                }
            });
        }

        private void UpdateCalendarContacts()
        {
         
           // Resetting the map makes GetUnusedColour restart each employee at its seeded index
           // after every refresh.
           _employeeIndex.Clear();
           _employeeIndex = new Dictionary<int, int>();
            foreach (IContactNode contact in DataContext.ContactElements.AsList)
            {
                contact.RefreshCalendars();
                // Sent through the default messenger, one message per contact, right after that
                // contact's calendars are refreshed.
                Messenger.Default.Send(new CalendarUpdateMessage(contact));
            }
        }
    }
}
