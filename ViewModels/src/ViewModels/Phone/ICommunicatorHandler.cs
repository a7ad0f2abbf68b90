/*
 * Declares the contract through which the view models reach the back-end: the chat handler, the
 * Asterisk callback and service handler, and the communicator data service, each paired with the
 * address and machine name it is connected to. Besides starting, reconnecting and disconnecting
 * those services, it covers saving and removing DTOs, creating contacts and groups, employee-state
 * schedules and history, loading templates and calendars, and sending SMS and email. It extends
 * IDisposable, so whoever holds an instance is responsible for disposing it.
 */
namespace ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using AsteriskService.Services.Contracts.Callback;
    using AsteriskService.Services.DTO.Events;
    using Communicator.Services.Contracts;
    using Communicator.Services.DTO;
    using Models;
    using Models.Tree.Contacts;
    using Models.Tree.Interfaces;
    using Company = Models.Company;
    using ServiceTypeEnum = Models.Enums.ServiceTypeEnum;

    /// <summary>The connection of the program to its back-end services (CommunicatorHandler).</summary>
    public interface ICommunicatorHandler : IDisposable
    {
        IChatServiceHandler ChatServiceHandler { get; }
        event ChatServiceChanged ChatServiceChangedEvent;
        BaseAsteriskCallback AsteriskCallbackService { get; }
        event EventHandler StateTemplateUpdated;
        string CommunicatorConnectedAddress { get; }
        string CommunicatorConnectedMachineName { get; }
        string AsteriskConnectedAddress { get; }
        string AsteriskConnectedMachineName { get; }
        string ChatConnectedAddress { get; }
        string ChatConnectedMachineName { get; }
        ICommunicatorDataService CommunicatorService { get; }
        List<CDR> LastFiveEstablishingCallDTOList { get; }
        bool StopRefresh { get; set; }
        bool LoggedIn { get; set; }
        AsteriskServiceHandler AsteriskServiceHandler { get; set; }

        void Start();
        void Start(Company company, bool isRefresh);
        void OpenLogStream();
        Task<bool> SendSMS(string from, string[] to, string message);
        bool SendEmail(string subject, string message, string from, string to);
        void StopUpdateThreads();
        Task SetCallerHistory(string callerNumber, ITalkItem talkItem, SpeakingEnum callType);
        Models.ContactPhone CreatePhoneItem(ContactElement contact, ContactDetails details);
        ContactElement CreateContactElement(IGroupNode group, string name);
        Task<string> GetDefaultExtensionAsync(int employeeID);
        Task<string> GetDefaultExtensionForRightClickCallAsync(int employeeID);
        Task<string> GetDefaultMobileAsync(int employeeID);
        IList<TranslationLine> GetTranslations(string language);
        /// <summary>
        /// One overload takes a single DTO and the other a list; the phonebook and template view
        /// models pass single contact and template DTOs and handle any exception in their own catch
        /// blocks.
        /// </summary>
        void RemoveDTO(BaseSaveDTO dto);
        void RemoveDTO(List<BaseSaveDTO> dto);
        void RemoveCustomContact(object custom);
        /// <summary>
        /// The view models here treat the returned DTO as optional: the phonebook casts it with as
        /// and falls back to the object it sent, while the template editor ignores it and reloads
        /// the templates instead.
        /// </summary>
        BaseSaveDTO SaveDTO(BaseSaveDTO dto);
        /// <summary>
        /// take and skip page through the history; for example, take 20 with skip 40 asks for the
        /// third page of twenty.
        /// </summary>
        IList<CallHistoryItem> GetCallHistory(string extension, int take, int skip);
        IList<DeepdeskInfos> GetDeepdeskInfos();
        void SetDefaultExtension(int companyID, int employeeID, string defaultExtension);
        IList<Models.EmployeeStateSchedule> GetEmployeeStateSchedules(int employeeID);
        Softphone GetSoftphoneData(string extension);
        bool SetEmployeeState(int employeeID, int stateID);
        void PostponeState(int stateID, DateTime newEndTime);
        void SaveEmployeeStateSchedule(Communicator.Services.DTO.EmployeeStateSchedule employeeStateSchedule);
        /// <summary>
        /// QueueAgentsManager sets Parent on the returned node itself and counts the creation as a
        /// success only when the node's DTO carries a positive ID.
        /// </summary>
        ContactGroupNode CreateContactGroup(string name, string groupKey, bool isGlobal);
        Employee Login();
        void ReconnectToServices();
        bool CreateServices(string accessToken, int? companyID);
        void DisconnectServices();
        Task GetCustomContacts(Action callback);
        void RefreshCustomContacts();
        Task AddContactToContactGroup(Contact contact);
        void UpdateSpeedDails();
        Task<bool> GetCalendars();
        Task GetStateTemplates();
        /// <summary>
        /// The template editor awaits this after its saves and before it raises the template
        /// change, so listeners are told only after this reload finishes.
        /// </summary>
        Task GetMessageTemplates();
        Task GetRunPrograms();
        void GetSMSLog();
        List<MessageLog> GetMessageLogs();
        List<Models.EmployeeStateEntry> GetStateHistory(int employeeID);
        List<Models.EmployeeStateEntry> GetStateHistory(int employeeID, DateTime from, DateTime to);
        List<Models.EmployeeStateEntry> GetStateHistory(List<int> employeeIDs, DateTime from, DateTime to);
        IList<CallHistoryItem> GetLocalCallHistory(string extension, int take, int skip);
        List<string> GetServicePaths(ServiceTypeEnum serviceType);
        string ReadServicePath(string fullPath);
    }
}
