/*
 * Declares the data of one company as shared lists and dictionaries, with the loading state, so
 * callers can work on it without depending on DataContext. LoadedData, the two progress values and
 * AsteriskStatesCompleted describe how far loading has come, and the two events report it. As
 * DataContext implements it, Dispose empties the company's data and keeps the company list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Models.Settings;
using Models.Tree;
using Models.Tree.Interfaces;

namespace Models
{
    /// <summary>The loaded data of one company and how far its loading has come.</summary>
    public interface IDataContext : IDisposable
    {
        ThreadSafeList<Company> Companies { get; set; }
        Company CurrentCompany { get; set; }
        CommunicatorSetting CurrentSettings { get; set; }
        /// <summary>
        /// In DataContext, reads fall back from a set value to the current company's operator id,
        /// then to 0.
        /// </summary>
        int WLOperatorId { get; set; }

        ThreadSafeList<IGroupNode> Groups { get; }
        ThreadSafeList<CompanyLocationNode> Locations { get; }
        IGroupNode ZalmenixSystem { get; set; }
        IGroupNode QueueGroup { get; set; }
        IGroupNode ConferenceGroup { get; set; }
        ThreadSafeList<IContactNode> ContactElements { get; }
        EmployeeElement LoggedInContact { get; set; }
        IContactNode SelectedContact { get; set; }
        ThreadSafeList<IPhoneItem> PhoneItems { get; }
        ConcurrentDictionary<string, IPhoneItem> AllPhonesDictionary { get; }
        ThreadSafeList<IPhoneItem> SharedMobiles { get; set; }

        /// <summary>
        /// TalkItem registers itself here under its channel.
        /// </summary>
        ConcurrentDictionary<string, ITalkItem> TalkItemDictionary { get; }
        ThreadSafeList<QueueElement> QueueElements { get; }
        ThreadSafeList<IQueueAgent> QueueAgents { get; }
        ThreadSafeList<IQueueAgent> NoShowQueueAgents { get; }
        ThreadSafeList<IQueueWaitingItem> QueueWaitingItems { get; }
        ThreadSafeList<ConfrenceElement> ConferenceElements { get; }
        ConcurrentDictionary<string, SwitchItem> Switches { get; }
        ThreadSafeList<ICallerHistory> LocalCallHistory { get; }
        ThreadSafeList<ICalendarItem> CalendarItems { get; }

        ThreadSafeList<EmployeeState> EmployeeStates { get; }
        ThreadSafeList<StateTemplate> StateTemplates { get; }
        ThreadSafeList<PhoneAction> PhoneActions { get; }
        ThreadSafeList<PhoneActionParameter> PhoneActionParameterCollection { get; }
        ThreadSafeList<MessageTemplate> MessageTemplates { get; }
        ThreadSafeList<RunProgram> RunPrograms { get; }
        ThreadSafeList<SmsLog> SmsLogs { get; set; }
        ThreadSafeList<Holiday> Holidays { get; }

        bool ShowDDI { get; set; }
        bool IsOverviewActive { get; set; }
        bool IsStartupEvent { get; set; }
        bool RaiseProperties { get; set; }

        /// <summary>
        /// In DataContext, adding a part raises the progress event, and ContactElements is added
        /// automatically once its three parts are in.
        /// </summary>
        ThreadSafeList<LoadableData> LoadedData { get; }
        int LoginProgress { get; set; }
        int LoadingProgress { get; set; }
        /// <summary>
        /// In DataContext, changing it to true adds HistoryEvents to LoadedData and raises
        /// AsteriskStatesCompletedEvent.
        /// </summary>
        bool AsteriskStatesCompleted { get; set; }

        /// <summary>(old progress, new progress, data loaded so far): raised when the progress moves or a part of the data is loaded.</summary>
        event Action<int, int, List<LoadableData>> LoadingProgressChangedEvent;
        /// <summary>
        /// In DataContext, raised on each change of AsteriskStatesCompleted to true, after the
        /// progress event.
        /// </summary>
        event Action AsteriskStatesCompletedEvent;
    }
}
