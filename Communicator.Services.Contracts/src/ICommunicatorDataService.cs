using System;
using System.Collections.Generic;
using System.ServiceModel;
using BackendService.WCF.DataService.Contracts.Callback;
using Communicator.Services.DTO;
using Communicator.Services.DTO.RunProgramDTOs;

namespace Communicator.Services.Contracts
{
    /// <summary>
    /// The communicator's data service: the company's employees, phones, queues, contacts, states,
    /// templates, settings and logs for the logged-in user, and the live changes of them through
    /// CallBack.ICommunicatorCallback once the client subscribes to its company. Operations are
    /// synchronous (Mono's WCF cannot carry Task-based ones); the Async* forms are extensions.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(CallBack.ICommunicatorCallback))]
    public interface ICommunicatorDataService : IWCFService, ICallBackService
    {
        [OperationContract(IsOneWay = true)]
        [SubscriptionAttribute("CompanyID")]
        void SubscribeToCompany(int companyID);

        [OperationContract(IsOneWay = true)]
        [UnsubscriptionAttribute("CompanyID")]
        void UnsubscribeToCompany(int companyID);

        [OperationContract]
        Employee Login();

        /// <summary>The addresses of the service type's servers with their priorities (lower first) for the company.</summary>
        [OperationContract]
        Dictionary<string, int> GetPriorities(int serviceType, int? companyID);

        [OperationContract]
        List<string> GetServicePaths(int serviceType);

        [OperationContract]
        List<Company> GetCompanies();

        [OperationContract]
        List<CompanyLocation> GetCompanyLocations(int companyID);

        [OperationContract]
        List<Employee> GetEmployees(int companyID);

        [OperationContract]
        List<PhoneItem> GetPhoneItems(int companyID);

        [OperationContract]
        List<PhoneItem> GetSharedMobiles(int companyID);

        [OperationContract]
        List<SpeedDialPhoneBook> GetSpeedDials(int companyID, int extension);

        [OperationContract]
        List<Queue> GetQueues(int companyID);

        [OperationContract]
        List<ContactGroup> GetContactGroups(int companyID);

        [OperationContract]
        string GetDefaultExtension(int companyID, int employeeID);

        /// <summary>The employee's default extension, falling back to the employee's first extension when none is chosen.</summary>
        [OperationContract]
        string AllwaysGetDefaultExtension(int companyID, int employeeID);

        [OperationContract]
        bool SetDefaultExtension(int companyID, int employeeID, string defaultExtension);

        [OperationContract]
        string GetDefaultMobile(int companyID, int employeeID);

        [OperationContract]
        Softphone GetSoftphone(int companyID, string extension);

        /// <summary>Stores new and changed records (a record with a Tombstone is deleted) and returns them as stored.</summary>
        [OperationContract]
        List<BaseSaveDTO> Save(List<BaseSaveDTO> dtos);

        [OperationContract]
        void Remove(List<BaseSaveDTO> dtos);

        [OperationContract]
        List<EmployeeState> GetEmployeeStates();

        [OperationContract]
        List<PhoneAction> GetPhoneActions();

        [OperationContract]
        bool SetEmployeeState(int companyID, int employeeID, int stateID);

        [OperationContract]
        EmployeeStateEntry GetCurrentStateEntry(int employeeID);

        /// <summary>Moves the planned end of the state entry stateID to newEndTime.</summary>
        [OperationContract]
        bool PostponeEmployeeState(int stateID, DateTime newEndTime);

        [OperationContract]
        List<EmployeeStateSchedule> GetStateSchedules(int companyID, int employeeID);

        /// <summary>Stores the schedule; clientTime is the client's clock, against which the schedule's times were set.</summary>
        [OperationContract]
        bool SaveEmployeeStateSchedule(EmployeeStateSchedule schedule, DateTime clientTime);

        [OperationContract]
        List<EmployeeStateScheduleTemplate> GetStateScheduleTemplates(int companyID, int employeeID);

        [OperationContract]
        List<EmployeeStateEntry> GetStateHistory(int companyID, int employeeID, DateTime from, DateTime to);

        [OperationContract]
        List<EmployeeStateEntry> GetStateHistories(int companyID, List<int> employeeIDs, DateTime from, DateTime to);

        [OperationContract]
        List<MessageTemplate> GetMessageTemplatesWithLocationsByEmployeeID(int companyID, int employeeID);

        [OperationContract]
        List<RunProgramDTO> GetRunProgramsWithLocationsByEmployeeID(int companyID, int employeeID);

        [OperationContract]
        List<SMSBatch> GetSMSBatches(int companyID, int take, int skip);

        [OperationContract]
        List<MessageLog> GetMessageLogs(int companyID);

        [OperationContract]
        bool SendEmail(int companyID, string subject, string message, string from, string to);

        [OperationContract]
        List<CDR> GetCDR(int companyID, string extension, int take, int skip);

        /// <summary>The extension's latest calls in one direction (1 outgoing, 2 incoming).</summary>
        [OperationContract]
        List<CDR> GetCDRByDirection(int companyID, string extension, int take, int skip, int direction);

        [OperationContract]
        List<CalendarEvent> GetCalendarEventsForCompany(int companyID, DateTime startTime, DateTime endTime);

        [OperationContract]
        List<Holiday> GetHolidays(string language);

        [OperationContract]
        List<TranslationLine> GetTranslations(string language);

        [OperationContract]
        List<DeepdeskInfos> GetDeepdeskInfos();

        [OperationContract]
        SettingGroup LoadEmployeeSettings();

        [OperationContract]
        bool SaveSettings(SettingGroup root);

        [OperationContract]
        bool DeleteAllSettings();
    }
}
