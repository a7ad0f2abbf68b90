/*
 * Declares the asynchronous REST operations of the communicator service. Each method carries a
 * Route attribute whose template gives the endpoint path and, for many, query parameters filled by
 * numbered placeholders. Each method returns a Task of RestResponse wrapping the typed result.
 * Authentication data reaches the client through SetToken or SetCredentials rather than through
 * each call. Several operations share one path, such as DTO, SwitchBox and EmployeeState, so the
 * route string alone does not identify a call.
 */
using Communicator.Services.DTO;
using IxtaVia.Client.Base;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxtaVia.Client.Interfaces
{
    /// <summary>
    /// Extends IDisposable, so whoever creates an implementation should dispose it when done.
    /// </summary>
    public interface ICommunicatorRestClient : IDisposable
    {
        /// <summary>
        /// Stores a token on the client for later calls. It is offered alongside SetCredentials,
        /// and the interface does not say which applies if both are set.
        /// </summary>
        void SetToken(string token);
        void SetCredentials(string user, string password);

        [Route("Employees/?Company={0}")]
        Task<RestResponse<List<Employee>>> GetEmployees(int company);

        /// <summary>
        /// Cancels through the ScheduleAction path. The placeholders follow the parameter order:
        /// company, employee, extension.
        /// </summary>
        [Route("ScheduleAction/?Company={0}&Employee={1}&Extension={2}")]
        Task<RestResponse<bool>> CancelScheduledAction(int companyID, int employeeID, string extension);

        /// <summary>
        /// Placeholders follow the parameters, extension as {1} before employee as {2}, which is
        /// the reverse of the ScheduleAction route above. Keep the two straight when editing either
        /// signature.
        /// </summary>
        [Route("CurrentStateSchedule/?Company={0}&Extension={1}&Employee={2}")]
        Task<RestResponse<EmployeeStateSchedule>> GetCurrentStateScheduleForExtension(
            int companyID,
            string extension,
            int employeeID);

        /// <summary>
        /// The schedule object has no placeholder in the route, so it is not carried in the query
        /// string.
        /// </summary>
        [Route("EmployeeStateSchedule")]
        Task<RestResponse<bool>> SaveEmployeeStateSchedule(EmployeeStateSchedule employeeStateSchedule);

        /// <summary>
        /// Takes the same schedule object as SaveEmployeeStateSchedule on a separate path, but its
        /// response carries an int instead of a bool.
        /// </summary>
        [Route("EmployeeStateSchedule2")]
        Task<RestResponse<int>> SaveEmployeeStateSchedule2(EmployeeStateSchedule employeeStateSchedule);

        [Route("Queues/?Company={0}")]
        Task<RestResponse<List<Queue>>> GetQueues(int company);

        [Route("MobileNumbers/?Company={0}")]
        Task<RestResponse<List<MobileNumber>>> GetMobileNumbers(int company);

        [Route("SipExtensions/?Company={0}")]
        Task<RestResponse<List<SIPExtension>>> GetSipExtensions(int company);

        [Route("QueueMembersStateCount/?Company={0}")]
        Task<RestResponse<int>> GetQueueMembersStateCount(int company);

        /// <summary>
        /// The two DateTime values fill startTime and endTime in the query, so how they are written
        /// into the URL depends on whatever expands the template.
        /// </summary>
        [Route("GetCalendarEvents/?email={0}&startTime={1}&endTime={2}")]
        Task<RestResponse<List<CalendarEvent>>> GetCalendarEvents(string email,
            DateTime startTime,
            DateTime endTime);

        [Route("GetTTVehicles/?companyId={0}")]
        Task<RestResponse<List<TTVehicle>>> GetTTVehicles(int companyId);

        [Route("GetNextEmployeeStateSchedule/?companyID={0}&employeeID={1}")]
        Task<RestResponse<EmployeeStateSchedule>> GetNextEmployeeStateSchedule(
            int companyID,
            int employeeID);

        [Route("GetStateHistories/?companyID={0}&from={1}&to={2}")]
        Task<RestResponse<List<EmployeeStateEntry>>> GetStateHistories(
            int companyID,
            List<int> employeeIDs,
            DateTime from,
            DateTime to);

        /// <summary>
        /// Pages with skip before take, whereas GetCDR, GetCDRByDirection and GetSMSBatches take
        /// the take argument before skip, so mind the argument order when calling.
        /// </summary>
        [Route("GetXMLSettings/?skip={0}&take={1}")]
        Task<RestResponse<List<XMLSetting>>> GetXMLSettings(int skip, int take);

        [Route("PermissionToUpdate/?service={0}")]
        Task<RestResponse<bool>> PermissionToUpdate(string service);

        [Route("PermissionToCleanSettings/?companyID={0}")]
        Task<RestResponse<bool>> PermissionToCleanSettings(int companyID);

        [Route("GetPriorities/?serviceType={0}&companyID={1}")]
        Task<RestResponse<Dictionary<string, int>>> GetPriorities(
            int serviceType,
            int companyID);

        [Route("GetFunctions")]
        Task<RestResponse<List<string>>> GetFunctions();

        [Route("GetCurrentStateEntry/?employeeID={0}")]
        Task<RestResponse<EmployeeStateEntry>> GetCurrentStateEntry(int employeeID);

        /// <summary>
        /// Same shape as GetCDR with an extra direction number as {4}. The placeholders follow the
        /// parameter order, take as {2} then skip as {3}.
        /// </summary>
        [Route("GetCDRByDirection/?companyId={0}&extension={1}&take={2}&skip={3}&direction={4}")]
        Task<RestResponse<List<CDR>>> GetCDRByDirection(
            int companyId,
            string extension,
            int take,
            int skip,
            int direction);

        [Route("GetCurrentFunctions")]
        Task<RestResponse<List<Function>>> GetCurrentFunctions();

        [Route("GetCDRCalls/?companyId={0}")]
        Task<RestResponse<List<CDRCalls>>> GetCDRCalls(
            int companyId, List<string> extensions);

        /// <summary>
        /// Looked up by service type alone, with no company argument.
        /// </summary>
        [Route("ServicePaths/?ServiceType={0}")]
        Task<RestResponse<List<string>>> GetServicePaths(int serviceType);

        [Route("EmployeeSettings")]
        Task<RestResponse<SettingGroup>> LoadEmployeeSettings();

        /// <summary>
        /// Takes no arguments, so the only user and password this interface can hand over are those
        /// given earlier to SetCredentials.
        /// </summary>
        [Route("Login")]
        Task<RestResponse<Employee>> Login();

        [Route("PhoneItems/?Company={0}")]
        Task<RestResponse<List<PhoneItem>>> GetPhoneItems(int companyID);

        [Route("CompanyLocations/?Company={0}")]
        Task<RestResponse<List<CompanyLocation>>> GetCompanyLocations(int companyId);

        /// <summary>
        /// Extension is an int here, while GetCDR and GetSoftphone take it as a string and
        /// GetSwitchBox as a decimal.
        /// </summary>
        [Route("SpeedDials/?Company={0}&Extension={1}")]
        Task<RestResponse<List<SpeedDialPhoneBook>>> GetSpeedDials(
            int companyID,
            int extension);

        [Route("Companies")]
        Task<RestResponse<List<Company>>> GetCompanies();

        [Route("CalendarEventsForCompany/?Company={0}&StartTime={1}&EndTime={2}")]
        Task<RestResponse<List<CalendarEvent>>> GetCalendarEventsForCompany(
            int companyID,
            DateTime startTime,
            DateTime endTime);

        /// <summary>
        /// Translations, like Holidays, are keyed by a language string rather than by company.
        /// </summary>
        [Route("Translations/?Language={0}")]
        Task<RestResponse<List<TranslationLine>>> GetTranslations(string language);

        [Route("ContactGroups/?CompanyId={0}")]
        Task<RestResponse<List<ContactGroup>>> GetContactGroups(int companyId);

        [Route("RunPrograms/?Company={0}")]
        Task<RestResponse<List<RunProgram>>> GetRunPrograms(int companyID);

        /// <summary>
        /// Placeholders {2} and {3} are take then skip, matching the parameters. For example,
        /// GetCDR(1, "200", 50, 100) would fill
        /// Company=1&amp;Extension=200&amp;Take=50&amp;Skip=100 if placeholders are replaced by
        /// index.
        /// </summary>
        [Route("CDR/?Company={0}&Extension={1}&Take={2}&Skip={3}")]
        Task<RestResponse<List<CDR>>> GetCDR(
            int companyId,
            string extension,
            int take,
            int skip);

        [Route("SMSBatches/?Company={0}&Take={1}&Skip={2}")]
        Task<RestResponse<List<SMSBatch>>> GetSMSBatches(
            int companyId,
            int take, int skip);

        [Route("SharedMobiles/?Company={0}")]
        Task<RestResponse<List<PhoneItem>>> GetSharedMobiles(int companyID);

        [Route("SoftPhone/?Company={0}&Extension={1}")]
        Task<RestResponse<Softphone>> GetSoftphone(int companyID, string extension);

        [Route("EmployeeStateTypes")]
        Task<RestResponse<List<EmployeeState>>> GetEmployeeStateTypes();

        [Route("GetMessageTemplates/?companyID={0}")]
        Task<RestResponse<List<MessageTemplate>>> GetMessageTemplates(int companyID);

        [Route("MessageTemplatesByEmployee/?Company={0}&Employee={1}")]
        Task<RestResponse<List<MessageTemplate>>> GetMessageTemplatesByEmployeeID(
            int companyID,
            int employeeID);

        [Route("PhoneActionTypes")]
        Task<RestResponse<List<PhoneAction>>> GetPhoneActionTypes();

        [Route("StateSchedules/?Company={0}&Employee={1}")]
        Task<RestResponse<List<EmployeeStateSchedule>>> GetStateSchedules(int companyID, int employeeID);

        [Route("StateScheduleTemplatesByEmployee/?Company={0}&Employee={1}")]
        Task<RestResponse<List<EmployeeStateScheduleTemplate>>>
            GetStateScheduleTemplates(int companyID, int employeeID);

        [Route("StateHistory/?Company={0}&Employee={1}&From={2}&To={3}")]
        Task<RestResponse<List<EmployeeStateEntry>>> GetStateHistory(
            int companyID,
            int employeeID,
            DateTime from,
            DateTime to);

        [Route("GetDefaultExtension/?Employee={0}")]
        Task<RestResponse<string>> GetDefaultExtension(int employeeID);

        /// <summary>
        /// Employee comes first as {0} and Company second as {1}, matching this method's own
        /// parameter order, unlike StateSchedules and MessageTemplatesByEmployee, which put Company
        /// first.
        /// </summary>
        [Route("DefaultMobile/?Employee={0}&Company={1}")]
        Task<RestResponse<string>>  GetDefaultMobile(int employeeID, int companyID);

        [Route("Holidays/?Language={0}")]
        Task<RestResponse<List<Holiday>>> GetHolidays(string language);

        /// <summary>
        /// Setter counterpart to GetDefaultExtension, though the two use different paths,
        /// DefaultExtension and GetDefaultExtension.
        /// </summary>
        [Route("DefaultExtension/?Company={0}&Employee={1}&DefaultExtension={2}")]
        Task<RestResponse<bool>> SetDefaultExtension(
            int companyID,
            int employeeID,
            string defaultExtension);

        [Route("GetAllEmployeeStatesForCompany/?companyID={0}")]
        Task<RestResponse<List<EmployeeStateEntry>>> GetAllEmployeeStatesForCompany(int companyID);

        /// <summary>
        /// Shares the EmployeeState path with SetEmployeeState but sends only a state ID and a
        /// delay date, with no company or employee.
        /// </summary>
        [Route("EmployeeState/?State={0}&DelayDate={1}")]
        Task<RestResponse<bool>> PostponeEmployeeState(
            int stateID,
            DateTime newDateTime);


        [Route("AsyncSendEmail/?companyID={0}&subject={1}&message={2}&from={3}&to={4}")]
        Task<RestResponse<bool>> SendEmail(
            int companyID, string subject, string message, string from, string to);

        [Route("AsyncSendSMS/?from={0}&message={1}")]
        Task<RestResponse<bool>> SendSMS(string from, List<string> to, string message);

        /// <summary>
        /// REST call returning a bool, separate from the websocket client's Subscribe methods.
        /// </summary>
        [Route("SubscribeToCompany/?companyId={0}")]
        Task<RestResponse<bool>> SubscribeToCompany(int companyId);

        [Route("UnsubscribeToCompany/?companyId={0}")]
        Task<RestResponse<bool>> UnsubscribeToCompany(int companyId);

        [Route("UpdateSettings")]
        Task<RestResponse<bool>> UpdateSettings(SettingGroup rootToUpdate, List<Guid> groupIDs, List<Guid> settingsIDs);

        [Route("UploadXMLSettings")]
        Task<RestResponse<bool>> UploadXMLSettings(List<XMLSetting> list);

        [Route("SaveSettings")]
        Task<RestResponse<bool>> SaveSettings(SettingGroup root);

        [Route("DeleteAllSettings")]
        Task<RestResponse<bool>> DeleteAllSettings();

        /// <summary>
        /// SaveDTO and RemoveDTO share the DTO route and the same signature, so whatever tells them
        /// apart lies outside the route string. Both return a list of BaseSaveDTO.
        /// </summary>
        [Route("DTO")]
        Task<RestResponse<List<BaseSaveDTO>>> SaveDTO(List<BaseSaveDTO> Dto);

        [Route("DTO")]
        Task<RestResponse<List<BaseSaveDTO>>> RemoveDTO(List<BaseSaveDTO> Dto);

        [Route("EmployeeState/?Company={0}&Employee={1}&State={2}")]
        Task<RestResponse<bool>> SetEmployeeState(
            int companyID,
            int employeeID,
            int stateID);


        /// <summary>
        /// Marked Obsolete, so each call site gets a compiler warning. Extension is an int here.
        /// </summary>
        [Route("GetPhoneSchedule/?company={0}&extension={1}")]
        [Obsolete]
        Task<RestResponse<List<PhoneSchedule>>> GetPhoneSchedule(
            int company,
            int extension);

        [Route("CompanyCurrentStateSchedule/?Company={0}&Employee={1}")]
        Task<RestResponse<List<EmployeeStateSchedule>>> CurrentStateScheduleForCompany(
            int companyID,
            int employeeID);

        [Route("MessageLogs/?Company={0}")]
        Task<RestResponse<List<MessageLog>>> GetMessageLogs(
            int company);

        /// <summary>
        /// Like Login, takes no arguments and returns only a bool.
        /// </summary>
        [Route("CheckLoginCredentials")]
        Task<RestResponse<bool>> CheckLoginCredentials();

        [Route("SwitchBoxes/?Company={0}")]
        Task<RestResponse<List<SwitchBox>>> GetSwitchBoxes(int company);

        [Route("SwitchBox/?Company={0}&Extension={1}")]
        Task<RestResponse<SwitchBox>> GetSwitchBox(int company, decimal extension);

        /// <summary>
        /// SaveSwitchBox and RemoveSwitchBox share the SwitchBox path, which GetSwitchBox also uses
        /// with a query. Saving returns a BaseSaveDTO list, while removing returns a bool.
        /// </summary>
        [Route("SwitchBox")]
        Task<RestResponse<List<BaseSaveDTO>>> SaveSwitchBox(SwitchBox switchBox);

        [Route("SwitchBox")]
        Task<RestResponse<bool>> RemoveSwitchBox(SwitchBox switchBox);
    }
}
