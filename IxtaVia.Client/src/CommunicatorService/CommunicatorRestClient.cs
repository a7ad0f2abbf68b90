/*
 * Exposes the Communicator data service operations as async methods, each of which makes exactly
 * one call to the injected RestClient's SendRequest and returns its typed RestResponse unchanged.
 * Each call passes an HTTP verb, an optional body, the operation name as a string, and the
 * remaining scalar arguments in order. Lists and complex objects instead go into a body that
 * CreateBody builds from a name-to-value dictionary. Credentials and tokens are handed to the same
 * RestClient instance that every operation uses. The class never disposes that RestClient: its
 * Dispose is empty, so whoever created the instance keeps ownership of it.
 */
using Communicator.Services.DTO;
using IxtaVia.Client.Base;
using IxtaVia.Client.Interfaces;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace IxtaVia.Client.CommunicatorService
{
    /// <summary>
    /// Rest Client CommunicatorService
    /// </summary>
    public class CommunicatorRestClient : ICommunicatorRestClient, IDisposable
    {
        /// <summary>
        /// Rest Client
        /// </summary>
        private readonly RestClient restClient;

        /// <summary>
        /// Get default service address
        /// </summary>
        public string DefaultServiceAddress
        {
            // Read-only and computed on each access, but it always yields the same literal. No
            // method in this class reads it, so changing it has no effect on the operations below.
            get
            {
                // Relative path with a trailing slash and no host part.
                return "api/CommunicatorDataService/v1/";
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="restClient">rest client</param>
        public CommunicatorRestClient(
            RestClient restClient)
        {
            // Rejects a null client here, so a missing dependency fails at construction rather
            // than at the first operation call. The exception carries no parameter name.
            this.restClient = restClient ?? throw new ArgumentNullException();
        }

        /// <summary>
        /// Set credentials
        /// </summary>
        /// <param name="user">user</param>
        /// <param name="password">password</param>
        public void SetCredentials(string user, string password)
        {
            // Forwards straight to the shared RestClient. Every operation in this class uses that
            // same instance, so whatever it stores applies to all later calls made through this
            // object and through any other holder of the same RestClient.
            this.restClient.SetCredentials(user, password);
        }

        /// <summary>
        /// Set token
        /// </summary>
        /// <param name="token">token</param>
        public void SetToken(string token)
        {
            // Same forwarding as SetCredentials. This class keeps no token of its own.
            this.restClient.SetToken(token);
        }

        public async Task<RestResponse<List<Employee>>> GetEmployees(int company)
        {
            // Typical read pattern: Post with a null body, the operation name, then the scalar
            // arguments in parameter order. Most reads here use Post. Only CancelScheduledAction
            // and PostponeEmployeeState use Put, and only DeleteAllSettings, RemoveDTO and
            // RemoveSwitchBox use Delete.
            return await restClient.SendRequest<RestResponse<List<Employee>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetEmployees", company);
        }

        public async Task<RestResponse<bool>> CancelScheduledAction(int companyID, int employeeID, string extension)
        {
            // Uses Put, unlike most calls. The three values are passed in the order companyID,
            // employeeID, extension.
            return await restClient.SendRequest<RestResponse<bool>, ICommunicatorRestClient>(HttpMethod.Put, null, "CancelScheduledAction", companyID, employeeID, extension);
        }

        public async Task<RestResponse<EmployeeStateSchedule>> GetCurrentStateScheduleForExtension(int companyID, string extension, int employeeID)
        {
            // The argument order here is companyID, extension, employeeID. This differs from the
            // order in CancelScheduledAction, so keep each call's order as written when editing.
            return await restClient.SendRequest<RestResponse<EmployeeStateSchedule>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetCurrentStateScheduleForExtension", companyID, extension, employeeID);
        }

        public async Task<RestResponse<bool>> SaveEmployeeStateSchedule(EmployeeStateSchedule employeeStateSchedule)
        {
            // The object travels in the body under the key "employeeStateSchedule". Changing that
            // key string changes what CreateBody receives.
            var parameters = new Dictionary<string, Object> { { "employeeStateSchedule", employeeStateSchedule } };
            // Everything is in the body, so null is passed where other methods pass positional
            // values.
            return await restClient.SendRequest<RestResponse<bool>, ICommunicatorRestClient>(HttpMethod.Post, restClient.CreateBody(parameters), "SaveEmployeeStateSchedule", null);
        }

        /// <summary>
        /// Sends the same body shape as SaveEmployeeStateSchedule but under a different operation
        /// name, and expects an Int32 result instead of a bool.
        /// </summary>
        public async Task<RestResponse<Int32>> SaveEmployeeStateSchedule2(EmployeeStateSchedule employeeStateSchedule)
        {
            var parameters = new Dictionary<string, Object> { { "employeeStateSchedule", employeeStateSchedule } };
            return await restClient.SendRequest<RestResponse<Int32>, ICommunicatorRestClient>(HttpMethod.Post, restClient.CreateBody(parameters), "SaveEmployeeStateSchedule2", null);
        }

        public async Task<RestResponse<List<Queue>>> GetQueues(int companyID)
        {
            return await restClient.SendRequest<RestResponse<List<Queue>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetQueues", companyID);
        }

        public async Task<RestResponse<List<MobileNumber>>> GetMobileNumbers(int companyID)
        {
            return await restClient.SendRequest<RestResponse<List<MobileNumber>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetMobileNumbers", companyID);
        }

        public async Task<RestResponse<List<SIPExtension>>> GetSipExtensions(int companyID)
        {
            return await restClient.SendRequest<RestResponse<List<SIPExtension>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetSipExtensions", companyID);
        }

        public async Task<RestResponse<int>> GetQueueMembersStateCount(int companyID)
        {
            return await restClient.SendRequest<RestResponse<int>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetQueueMembersStateCount", companyID);
        }

        public async Task<RestResponse<List<CalendarEvent>>> GetCalendarEvents(string email, DateTime startTime, DateTime endTime)
        {
            // The DateTime values are passed as they are. No time-zone conversion happens in this
            // class.
            return await restClient.SendRequest<RestResponse<List<CalendarEvent>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetCalendarEvents", email, startTime, endTime);
        }

        public async Task<RestResponse<List<TTVehicle>>> GetTTVehicles(int companyId)
        {
            return await restClient.SendRequest<RestResponse<List<TTVehicle>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetTTVehicles", companyId);
        }

        public async Task<RestResponse<EmployeeStateSchedule>> GetNextEmployeeStateSchedule(int companyID, int employeeID)
        {
            return await restClient.SendRequest<RestResponse<EmployeeStateSchedule>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetNextEmployeeStateSchedule", companyID, employeeID);
        }

        public async Task<RestResponse<List<EmployeeStateEntry>>> GetStateHistories(int companyID, List<int> employeeIDs, DateTime from, DateTime to)
        {
            // Mixed pattern: only the ID list goes in the body, while companyID, from and to stay
            // positional. For example, with companyID 5 and employeeIDs [1, 2], the body holds
            // just "employeeIDs" and 5 leads the positional values.
            var parameters = new Dictionary<string, object> { { "employeeIDs", employeeIDs } };
            return await restClient.SendRequest<RestResponse<List<EmployeeStateEntry>>, ICommunicatorRestClient>(HttpMethod.Post, restClient.CreateBody(parameters), "GetStateHistories", companyID, from, to);
        }

        public async Task<RestResponse<List<XMLSetting>>> GetXMLSettings(int skip, int take)
        {
            // Paging order here is skip, then take. GetCDR, GetCDRByDirection and GetSMSBatches
            // use take before skip, so with take 20 and skip 40 those three receive 20 first,
            // while this method receives 40 first.
            return await restClient.SendRequest<RestResponse<List<XMLSetting>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetXMLSettings", skip, take);
        }

        public async Task<RestResponse<bool>> PermissionToUpdate(string service)
        {
            return await restClient.SendRequest<RestResponse<bool>, ICommunicatorRestClient>(HttpMethod.Post, null, "PermissionToUpdate", service);
        }

        public async Task<RestResponse<bool>> PermissionToCleanSettings(int companyID)
        {
            return await restClient.SendRequest<RestResponse<bool>, ICommunicatorRestClient>(HttpMethod.Post, null, "PermissionToCleanSettings", companyID);
        }

        public async Task<RestResponse<Dictionary<string, int>>> GetPriorities(int serviceType, int companyID)
        {
            return await restClient.SendRequest<RestResponse<Dictionary<string, int>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetPriorities", serviceType, companyID);
        }

        public async Task<RestResponse<List<string>>> GetFunctions()
        {
            // Takes no parameters, so null is passed in place of positional values. The same is
            // done by GetCurrentFunctions, LoadEmployeeSettings, Login, GetCompanies,
            // GetEmployeeStateTypes, GetPhoneActionTypes, DeleteAllSettings and
            // CheckLoginCredentials.
            return await restClient.SendRequest<RestResponse<List<string>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetFunctions", null);
        }

        public async Task<RestResponse<EmployeeStateEntry>> GetCurrentStateEntry(int employeeID)
        {
            return await restClient.SendRequest<RestResponse<EmployeeStateEntry>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetCurrentStateEntry", employeeID);
        }

        public async Task<RestResponse<List<CDR>>> GetCDRByDirection(int companyId, string extension, int take, int skip, int direction)
        {
            // Same argument order as GetCDR, with direction appended last.
            return await restClient.SendRequest<RestResponse<List<CDR>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetCDRByDirection", companyId, extension, take, skip, direction);
        }

        public async Task<RestResponse<List<Function>>> GetCurrentFunctions()
        {
            return await restClient.SendRequest<RestResponse<List<Function>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetCurrentFunctions", null);
        }

        public async Task<RestResponse<List<CDRCalls>>> GetCDRCalls(int companyId, List<string> extensions)
        {
            var parameters = new Dictionary<string, object> { { "extensions", extensions } };
            // The extensions list goes in the body under "extensions", and companyId is the only
            // positional value.
            return await restClient.SendRequest<RestResponse<List<CDRCalls>>, ICommunicatorRestClient>(HttpMethod.Post, restClient.CreateBody(parameters), "GetCDRCalls", companyId);
        }

        public async Task<RestResponse<List<string>>> GetServicePaths(int serviceType)
        {
            return await restClient.SendRequest<RestResponse<List<string>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetServicePaths", serviceType);
        }

        public async Task<RestResponse<SettingGroup>> LoadEmployeeSettings()
        {
            return await restClient.SendRequest<RestResponse<SettingGroup>, ICommunicatorRestClient>(HttpMethod.Post, null, "LoadEmployeeSettings", null);
        }

        public async Task<RestResponse<Employee>> Login()
        {
            // Sends neither a body nor arguments. The only caller-specific input this class can
            // supply is what SetCredentials or SetToken earlier gave the shared RestClient.
            return await restClient.SendRequest<RestResponse<Employee>, ICommunicatorRestClient>(HttpMethod.Post, null, "Login", null);
        }

        public async Task<RestResponse<List<PhoneItem>>> GetPhoneItems(int companyID)
        {
            return await restClient.SendRequest<RestResponse<List<PhoneItem>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetPhoneItems", companyID);
        }

        public async Task<RestResponse<List<CompanyLocation>>> GetCompanyLocations(int companyId)
        {
            return await restClient.SendRequest<RestResponse<List<CompanyLocation>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetCompanyLocations", companyId);
        }

        public async Task<RestResponse<List<SpeedDialPhoneBook>>> GetSpeedDials(int companyID, int extension)
        {
            // The extension is an int here, a string in methods such as GetSoftphone and GetCDR,
            // and a decimal in GetSwitchBox. Each is passed exactly as typed.
            return await restClient.SendRequest<RestResponse<List<SpeedDialPhoneBook>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetSpeedDials", companyID, extension);
        }

        public async Task<RestResponse<List<Company>>> GetCompanies()
        {
            return await restClient.SendRequest<RestResponse<List<Company>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetCompanies", null);
        }

        public async Task<RestResponse<List<CalendarEvent>>> GetCalendarEventsForCompany(int companyID, DateTime startTime, DateTime endTime)
        {
            return await restClient.SendRequest<RestResponse<List<CalendarEvent>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetCalendarEventsForCompany", companyID, startTime, endTime);
        }

        public async Task<RestResponse<List<TranslationLine>>> GetTranslations(string language)
        {
            return await restClient.SendRequest<RestResponse<List<TranslationLine>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetTranslations", language);
        }

        public async Task<RestResponse<List<ContactGroup>>> GetContactGroups(int companyId)
        {
            return await restClient.SendRequest<RestResponse<List<ContactGroup>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetContactGroups", companyId);
        }

        public async Task<RestResponse<List<RunProgram>>> GetRunPrograms(int companyID)
        {
            return await restClient.SendRequest<RestResponse<List<RunProgram>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetRunPrograms", companyID);
        }

        public async Task<RestResponse<List<CDR>>> GetCDR(int companyId, string extension, int take, int skip)
        {
            return await restClient.SendRequest<RestResponse<List<CDR>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetCDR", companyId, extension, take, skip);
        }

        public async Task<RestResponse<List<SMSBatch>>> GetSMSBatches(int companyId, int take, int skip)
        {
            return await restClient.SendRequest<RestResponse<List<SMSBatch>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetSMSBatches", companyId, take, skip);
        }

        public async Task<RestResponse<List<PhoneItem>>> GetSharedMobiles(int companyID)
        {
            return await restClient.SendRequest<RestResponse<List<PhoneItem>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetSharedMobiles", companyID);
        }

        public async Task<RestResponse<Softphone>> GetSoftphone(int companyID, string extension)
        {
            return await restClient.SendRequest<RestResponse<Softphone>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetSoftphone", companyID, extension);
        }

        public async Task<RestResponse<List<EmployeeState>>> GetEmployeeStateTypes()
        {
            return await restClient.SendRequest<RestResponse<List<EmployeeState>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetEmployeeStateTypes", null);
        }

        public async Task<RestResponse<List<MessageTemplate>>> GetMessageTemplates(int companyID)
        {
            return await restClient.SendRequest<RestResponse<List<MessageTemplate>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetMessageTemplates", companyID);
        }

        public async Task<RestResponse<List<MessageTemplate>>> GetMessageTemplatesByEmployeeID(int companyID, int employeeID)
        {
            return await restClient.SendRequest<RestResponse<List<MessageTemplate>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetMessageTemplatesByEmployeeID", companyID, employeeID);
        }

        public async Task<RestResponse<List<PhoneAction>>> GetPhoneActionTypes()
        {
            return await restClient.SendRequest<RestResponse<List<PhoneAction>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetPhoneActionTypes", null);
        }

        public async Task<RestResponse<List<EmployeeStateSchedule>>> GetStateSchedules(int companyID, int employeeID)
        {
            return await restClient.SendRequest<RestResponse<List<EmployeeStateSchedule>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetStateSchedules", companyID, employeeID);
        }

        public async Task<RestResponse<List<EmployeeStateScheduleTemplate>>> GetStateScheduleTemplates(int companyID, int employeeID)
        {
            return await restClient.SendRequest<RestResponse<List<EmployeeStateScheduleTemplate>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetStateScheduleTemplates", companyID, employeeID);
        }

        public async Task<RestResponse<List<EmployeeStateEntry>>> GetStateHistory(int companyID, int employeeID, DateTime from, DateTime to)
        {
            return await restClient.SendRequest<RestResponse<List<EmployeeStateEntry>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetStateHistory", companyID, employeeID, from, to);
        }

        public async Task<RestResponse<String>> GetDefaultExtension(int employeeID)
        {
            return await restClient.SendRequest<RestResponse<String>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetDefaultExtension", employeeID);
        }

        public async Task<RestResponse<String>> GetDefaultMobile(int employeeID, int companyID)
        {
            return await restClient.SendRequest<RestResponse<String>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetDefaultMobile", employeeID, companyID);
        }

        public async Task<RestResponse<List<Holiday>>> GetHolidays(string language)
        {
            return await restClient.SendRequest<RestResponse<List<Holiday>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetHolidays", language);
        }

        public async Task<RestResponse<Boolean>> SetDefaultExtension(int companyID, int employeeID, string defaultExtension)
        {
            return await restClient.SendRequest<RestResponse<Boolean>, ICommunicatorRestClient>(HttpMethod.Post, null, "SetDefaultExtension", companyID, employeeID, defaultExtension);
        }

        public async Task<RestResponse<List<EmployeeStateEntry>>> GetAllEmployeeStatesForCompany(int companyID)
        {
            return await restClient.SendRequest<RestResponse<List<EmployeeStateEntry>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetAllEmployeeStatesForCompany", companyID);
        }

        /// <summary>
        /// Obsolete makes the compiler warn at call sites. The method still sends its request
        /// exactly like the others.
        /// </summary>
        [Obsolete]
        public async Task<RestResponse<List<PhoneSchedule>>> GetPhoneSchedule(int companyID, int extension)
        {
            return await restClient.SendRequest<RestResponse<List<PhoneSchedule>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetPhoneSchedule", companyID, extension);
        }

        public async Task<RestResponse<List<BaseSaveDTO>>> SaveDTO(List<BaseSaveDTO> Dto)
        {
            // The body key is "Dto" with a capital D, while RemoveDTO uses "dto". The keys are
            // case-sensitive strings, so keep each one as written.
            var parameters = new Dictionary<string, Object> { { "Dto", Dto } };
            return await restClient.SendRequest<RestResponse<List<BaseSaveDTO>>, ICommunicatorRestClient>(HttpMethod.Post, restClient.CreateBody(parameters), "SaveDTO", null);
        }

        /// <summary>
        /// All five values, including the message text, are positional, and no body is sent. This
        /// differs from SendSMS, which puts its recipient list in the body.
        /// </summary>
        public async Task<RestResponse<Boolean>> SendEmail(int companyID, string subject, string message, string from, string to)
        {
            return await restClient.SendRequest<RestResponse<Boolean>, ICommunicatorRestClient>(HttpMethod.Post, null, "SendEmail", companyID, subject, message, from, to);
        }

        public async Task<RestResponse<Boolean>> SendSMS(string from, List<string> to, string message)
        {
            // Only the recipient list goes in the body. From and message stay positional, in that
            // order.
            var parameters = new Dictionary<string, Object> { { "to", to } };
            return await restClient.SendRequest<RestResponse<Boolean>, ICommunicatorRestClient>(HttpMethod.Post, restClient.CreateBody(parameters), "SendSMS", from, message);
        }

        public async Task<RestResponse<Boolean>> SubscribeToCompany(int companyID)
        {
            return await restClient.SendRequest<RestResponse<Boolean>, ICommunicatorRestClient>(HttpMethod.Post, null, "SubscribeToCompany", companyID);
        }

        public async Task<RestResponse<Boolean>> UnsubscribeToCompany(int companyID)
        {
            return await restClient.SendRequest<RestResponse<Boolean>, ICommunicatorRestClient>(HttpMethod.Post, null, "UnsubscribeToCompany", companyID);
        }

        public async Task<RestResponse<Boolean>> UpdateSettings(SettingGroup rootToUpdate, List<Guid> groupIDs, List<Guid> settingsIDs)
        {
            // All three values share one body under three separate keys, so no positional values
            // are needed.
            var parameters = new Dictionary<string, Object> { { "rootToUpdate", rootToUpdate }, { "groupIDs", groupIDs }, { "settingsIDs", settingsIDs } };
            return await restClient.SendRequest<RestResponse<Boolean>, ICommunicatorRestClient>(HttpMethod.Post, restClient.CreateBody(parameters), "UpdateSettings", null);
        }

        public async Task<RestResponse<Boolean>> UploadXMLSettings(List<XMLSetting> list)
        {
            var parameters = new Dictionary<string, Object> { { "list", list } };
            // The whole settings list goes in the body under "list".
            return await restClient.SendRequest<RestResponse<Boolean>, ICommunicatorRestClient>(HttpMethod.Post, restClient.CreateBody(parameters), "UploadXMLSettings", null);
        }

        public async Task<RestResponse<Boolean>> SaveSettings(SettingGroup root)
        {
            var parameters = new Dictionary<string, Object> { { "root", root } };
            return await restClient.SendRequest<RestResponse<Boolean>, ICommunicatorRestClient>(HttpMethod.Post, restClient.CreateBody(parameters), "SaveSettings", null);
        }

        public async Task<RestResponse<Boolean>> SetEmployeeState(int companyID, int employeeID, int stateID)
        {
            return await restClient.SendRequest<RestResponse<Boolean>, ICommunicatorRestClient>(HttpMethod.Post, null, "SetEmployeeState", companyID, employeeID, stateID);
        }

        public async Task<RestResponse<Boolean>> DeleteAllSettings()
        {
            // Delete with no body and no arguments.
            return await restClient.SendRequest<RestResponse<Boolean>, ICommunicatorRestClient>(HttpMethod.Delete, null, "DeleteAllSettings", null);
        }

        public async Task<RestResponse<List<BaseSaveDTO>>> RemoveDTO(List<BaseSaveDTO> dto)
        {
            var parameters = new Dictionary<string, Object> { { "dto", dto } };
            // Unlike DeleteAllSettings, this Delete carries a body, and it expects a list of
            // BaseSaveDTO back, just as SaveDTO does.
            return await restClient.SendRequest<RestResponse<List<BaseSaveDTO>>, ICommunicatorRestClient>(HttpMethod.Delete, restClient.CreateBody(parameters), "RemoveDTO", null);
        }

        public async Task<RestResponse<Boolean>> PostponeEmployeeState(int stateID, DateTime newDateTime)
        {
            // Put with two positional values: the state ID first, then the new time.
            return await restClient.SendRequest<RestResponse<Boolean>, ICommunicatorRestClient>(HttpMethod.Put, null, "PostponeEmployeeState", stateID, newDateTime);
        }

        public async Task<RestResponse<List<EmployeeStateSchedule>>> CurrentStateScheduleForCompany(int companyID, int employeeID)
        {
            return await restClient.SendRequest<RestResponse<List<EmployeeStateSchedule>>, ICommunicatorRestClient>(HttpMethod.Post, null, "CurrentStateScheduleForCompany", companyID, employeeID);
        }

        public async Task<RestResponse<List<MessageLog>>> GetMessageLogs(int company)
        {
            return await restClient.SendRequest<RestResponse<List<MessageLog>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetMessageLogs", company);
        }

        public async Task<RestResponse<bool>> CheckLoginCredentials()
        {
            // Sends no arguments, so whatever it checks can only come from what SetCredentials or
            // SetToken put on the shared RestClient.
            return await restClient.SendRequest<RestResponse<bool>, ICommunicatorRestClient>(HttpMethod.Post, null, "CheckLoginCredentials", null);
        }

        public async Task<RestResponse<List<SwitchBox>>> GetSwitchBoxes(int company)
        {
            return await restClient.SendRequest<RestResponse<List<SwitchBox>>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetSwitchBoxes", company);
        }

        public async Task<RestResponse<SwitchBox>> GetSwitchBox(int company, decimal extension)
        {
            // The extension is a decimal here and is passed without conversion.
            return await restClient.SendRequest<RestResponse<SwitchBox>, ICommunicatorRestClient>(HttpMethod.Post, null, "GetSwitchBox", company, extension);
        }

        public async Task<RestResponse<List<BaseSaveDTO>>> SaveSwitchBox(SwitchBox switchBox)
        {
            // The body dictionary is built inline under the key "switchBox". The call expects a
            // list of BaseSaveDTO back, not a bool.
            return await restClient.SendRequest<RestResponse<List<BaseSaveDTO>>, ICommunicatorRestClient>(HttpMethod.Post, restClient.CreateBody(new Dictionary<string, object> { { "switchBox", switchBox } }), "SaveSwitchBox", null);
        }

        public async Task<RestResponse<bool>> RemoveSwitchBox(SwitchBox switchBox)
        {
            // Uses the same body key as SaveSwitchBox but with Delete, and expects only a bool
            // back.
            return await restClient.SendRequest<RestResponse<bool>, ICommunicatorRestClient>(HttpMethod.Delete, restClient.CreateBody(new Dictionary<string, object> { { "switchBox", switchBox } }), "RemoveSwitchBox", null);
        }

        #region IDisposable Support

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
