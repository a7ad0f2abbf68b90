/*
 * Holds everything loaded for the current company in thread-safe lists and concurrent
 * dictionaries, plus the loading state. LoadedData records which parts are in, and every change to
 * it runs OnLoadedDataChanged. That handler derives ContactElements once employees, phones and
 * custom contacts are all present, and otherwise reports progress through
 * LoadingProgressChangedEvent. The LoadingProgress and AsteriskStatesCompleted setters feed the
 * same event. Dispose empties the company's data so another company can be loaded into the same
 * instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using Models.Settings;
using Models.Tree;
using Models.Tree.Interfaces;

namespace Models
{
    /// <summary>
    /// The loaded data of one company. The tree's groups compute their members from the flat lists here,
    /// so removing a contact from ContactElements takes it out of every group.
    /// </summary>
    public class DataContext : ObservableObject, IDataContext
    {
        /// <summary>
        /// The parts that together make LoadableData.ContactElements; OnLoadedDataChanged checks
        /// all three.
        /// </summary>
        private static readonly LoadableData[] ContactParts = { LoadableData.Employees, LoadableData.Phones, LoadableData.CustomContacts };
        private int _loginProgress;
        private int _loadingProgress;
        private bool _asteriskStatesCompleted;
        private bool _showDDI;
        private int? _wlOperatorId;

        public DataContext()
        {
            // LoadedData is created by its initializer before this body runs, so the handler can
            // be attached here.
            LoadedData.Changed += OnLoadedDataChanged;
        }

        public event Action<int, int, List<LoadableData>> LoadingProgressChangedEvent;
        public event Action AsteriskStatesCompletedEvent;

        public ThreadSafeList<Company> Companies { get; set; } = new ThreadSafeList<Company>();
        public Company CurrentCompany { get; set; }
        public CommunicatorSetting CurrentSettings { get; set; }

        public int WLOperatorId
        {
            // An explicitly set value wins, then the current company's operator id, then 0; with
            // nothing set and no company the result is 0.
            get { return _wlOperatorId ?? CurrentCompany?.WLOperatorID ?? 0; }
            set { _wlOperatorId = value; }
        }

        public ThreadSafeList<IGroupNode> Groups { get; } = new ThreadSafeList<IGroupNode>();
        public ThreadSafeList<CompanyLocationNode> Locations { get; } = new ThreadSafeList<CompanyLocationNode>();
        public IGroupNode ZalmenixSystem { get; set; }
        public IGroupNode QueueGroup { get; set; }
        public IGroupNode ConferenceGroup { get; set; }
        public ThreadSafeList<IContactNode> ContactElements { get; } = new ThreadSafeList<IContactNode>();
        public EmployeeElement LoggedInContact { get; set; }
        public IContactNode SelectedContact { get; set; }
        public ThreadSafeList<IPhoneItem> PhoneItems { get; } = new ThreadSafeList<IPhoneItem>();
        public ConcurrentDictionary<string, IPhoneItem> AllPhonesDictionary { get; } = new ConcurrentDictionary<string, IPhoneItem>();
        public ThreadSafeList<IPhoneItem> SharedMobiles { get; set; } = new ThreadSafeList<IPhoneItem>();

        public ConcurrentDictionary<string, ITalkItem> TalkItemDictionary { get; } = new ConcurrentDictionary<string, ITalkItem>();
        public ThreadSafeList<QueueElement> QueueElements { get; } = new ThreadSafeList<QueueElement>();
        public ThreadSafeList<IQueueAgent> QueueAgents { get; } = new ThreadSafeList<IQueueAgent>();
        public ThreadSafeList<IQueueAgent> NoShowQueueAgents { get; } = new ThreadSafeList<IQueueAgent>();
        public ThreadSafeList<IQueueWaitingItem> QueueWaitingItems { get; } = new ThreadSafeList<IQueueWaitingItem>();
        public ThreadSafeList<ConfrenceElement> ConferenceElements { get; } = new ThreadSafeList<ConfrenceElement>();
        public ConcurrentDictionary<string, SwitchItem> Switches { get; } = new ConcurrentDictionary<string, SwitchItem>();
        public ThreadSafeList<ICallerHistory> LocalCallHistory { get; } = new ThreadSafeList<ICallerHistory>();
        public ThreadSafeList<ICalendarItem> CalendarItems { get; } = new ThreadSafeList<ICalendarItem>();

        public ThreadSafeList<EmployeeState> EmployeeStates { get; } = new ThreadSafeList<EmployeeState>();
        public ThreadSafeList<StateTemplate> StateTemplates { get; } = new ThreadSafeList<StateTemplate>();
        public ThreadSafeList<PhoneAction> PhoneActions { get; } = new ThreadSafeList<PhoneAction>();
        public ThreadSafeList<PhoneActionParameter> PhoneActionParameterCollection { get; } = new ThreadSafeList<PhoneActionParameter>();
        public ThreadSafeList<MessageTemplate> MessageTemplates { get; } = new ThreadSafeList<MessageTemplate>();
        public ThreadSafeList<RunProgram> RunPrograms { get; } = new ThreadSafeList<RunProgram>();
        public ThreadSafeList<SmsLog> SmsLogs { get; set; } = new ThreadSafeList<SmsLog>();
        public ThreadSafeList<Holiday> Holidays { get; } = new ThreadSafeList<Holiday>();

        public bool ShowDDI
        {
            get { return _showDDI; }
            set { Set(ref _showDDI, value); }
        }

        public bool IsOverviewActive { get; set; }
        public bool IsStartupEvent { get; set; }
        public bool RaiseProperties { get; set; }

        public ThreadSafeList<LoadableData> LoadedData { get; } = new ThreadSafeList<LoadableData>();

        public int LoginProgress
        {
            get { return _loginProgress; }
            set { Set(ref _loginProgress, value); }
        }

        public int LoadingProgress
        {
            get { return _loadingProgress; }
            set
            {
                // Read before Set so handlers get the previous value: moving from 40 to 60 raises
                // (40, 60, loaded parts), while setting 60 again changes nothing and raises
                // nothing.
                int old = _loadingProgress;
                if (!Set(ref _loadingProgress, value)) return;
                LoadingProgressChangedEvent?.Invoke(old, value, LoadedData.Snapshot());
            }
        }

        /// <summary>Set when the exchange has replayed the live states: the history events count as loaded.</summary>
        public bool AsteriskStatesCompleted
        {
            get { return _asteriskStatesCompleted; }
            set
            {
                // Acts only on a change to true; setting it back to false just records the value
                // and leaves HistoryEvents in LoadedData.
                if (!Set(ref _asteriskStatesCompleted, value) || !value) return;
                // Adding to LoadedData runs OnLoadedDataChanged, so the progress event fires
                // before AsteriskStatesCompletedEvent.
                LoadedData.AddIfMissing(LoadableData.HistoryEvents);
                AsteriskStatesCompletedEvent?.Invoke();
            }
        }

        private void OnLoadedDataChanged()
        {
            var loaded = LoadedData.Snapshot();
            // Array.TrueForAll with the snapshot's Contains checks that each of the three parts is
            // loaded.
            if (!loaded.Contains(LoadableData.ContactElements) && Array.TrueForAll(ContactParts, loaded.Contains))
            {
                // This add raises LoadedData.Changed again, re-entering this handler with
                // ContactElements present, and that nested call raises the progress event;
                // returning here keeps the event from being raised twice. Example: with Employees
                // and Phones in, adding CustomContacts leads to exactly one event, listing all
                // four parts.
                LoadedData.AddIfMissing(LoadableData.ContactElements);
                return;
            }
            // Progress did not move, so old and new are both the current value.
            LoadingProgressChangedEvent?.Invoke(_loadingProgress, _loadingProgress, loaded);
        }

        /// <summary>Lets go of the company's data before another company (or the same one again) is loaded; the company list stays.</summary>
        public void Dispose()
        {
            // Talks are disposed while they can still be reached, before the dictionary is
            // cleared; talks that are not IDisposable are skipped.
            foreach (var talk in TalkItemDictionary.Values) (talk as IDisposable)?.Dispose();
            Groups.Clear();
            Locations.Clear();
            ContactElements.Clear();
            PhoneItems.Clear();
            AllPhonesDictionary.Clear();
            SharedMobiles.Clear();
            TalkItemDictionary.Clear();
            QueueElements.Clear();
            QueueAgents.Clear();
            NoShowQueueAgents.Clear();
            QueueWaitingItems.Clear();
            ConferenceElements.Clear();
            Switches.Clear();
            LocalCallHistory.Clear();
            CalendarItems.Clear();
            EmployeeStates.Clear();
            StateTemplates.Clear();
            PhoneActions.Clear();
            PhoneActionParameterCollection.Clear();
            MessageTemplates.Clear();
            RunPrograms.Clear();
            SmsLogs.Clear();
            Holidays.Clear();
            ZalmenixSystem = QueueGroup = ConferenceGroup = null;
            LoggedInContact = null;
            SelectedContact = null;
            // The backing fields are reset directly, so no property-changed, progress or
            // states-completed event fires for these two.
            _asteriskStatesCompleted = false;
            _loadingProgress = 0;
            // Companies stays because the company list is kept; removing the other parts raises
            // Changed, so the progress event reports the emptied list.
            LoadedData.RemoveAll(d => d != LoadableData.Companies);
        }
    }
}
