// Stand-in for the back end's database (the real back end commands a phone exchange and cannot
// be had here): the records of backend-data.json, kept in memory and changed by the services.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Communicator.Services.DTO;
using Communicator.Services.DTO.RunProgramDTOs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BackendStandIn
{
    /// <summary>A log-in: the bearer token the identity server gave, and the employee it stands for.</summary>
    public class User
    {
        public string Token;
        public int EmployeeID;
    }

    /// <summary>A phone as the exchange knows it, with its feature state.</summary>
    public class Extension
    {
        public int CompanyID;
        public string Number;
        public string Name;
        public string Ip;
        public int ConnectionMethod;
        public bool Dnd, Noc, Pause;
        public string Forward, Dual;
    }

    public class QueueMember
    {
        public int CompanyID;
        public string Queue;
        public string Extension;
        public int Penalty;
        public bool Paused;
        public string Iface => "SIP/" + Extension;
    }

    public class Store
    {
        public readonly object Gate = new object();
        public Dictionary<string, string> ServicePaths = new Dictionary<string, string>();
        public List<User> Users = new List<User>();
        public List<Company> Companies = new List<Company>();
        public List<CompanyLocation> Locations = new List<CompanyLocation>();
        public List<Employee> Employees = new List<Employee>();
        public List<PhoneItem> Phones = new List<PhoneItem>();
        public List<PhoneItem> SharedMobiles = new List<PhoneItem>();
        public Dictionary<int, List<SpeedDialPhoneBook>> SpeedDials = new Dictionary<int, List<SpeedDialPhoneBook>>();
        public List<DefaultExtension> DefaultExtensions = new List<DefaultExtension>();
        public List<Softphone> Softphones = new List<Softphone>();
        public List<Extension> Extensions = new List<Extension>();
        public List<Queue> Queues = new List<Queue>();
        public List<QueueMember> QueueMembers = new List<QueueMember>();
        public List<EmployeeState> States = new List<EmployeeState>();
        public List<PhoneAction> PhoneActions = new List<PhoneAction>();
        public List<EmployeeStateEntry> StateEntries = new List<EmployeeStateEntry>();
        public List<SMSBatch> SMSBatches = new List<SMSBatch>();
        public List<MessageLog> MessageLogs = new List<MessageLog>();
        public List<CDR> CDRs = new List<CDR>();
        public List<CalendarEvent> CalendarEvents = new List<CalendarEvent>();
        public Dictionary<string, List<Holiday>> Holidays = new Dictionary<string, List<Holiday>>();
        public List<TranslationLine> Translations = new List<TranslationLine>();
        public List<DeepdeskInfos> DeepdeskInfos = new List<DeepdeskInfos>();
        public List<Chat.Services.DTO.Chat> Chats = new List<Chat.Services.DTO.Chat>();
        public List<Chat.Services.DTO.Message> ChatMessages = new List<Chat.Services.DTO.Message>();
        public Dictionary<int, byte[]> EmployeeImages = new Dictionary<int, byte[]>();
        public Dictionary<int, SettingGroup> Settings = new Dictionary<int, SettingGroup>();
        /// <summary>Every record saved through Save: contact groups, contacts, templates, schedules, run programs.</summary>
        [JsonIgnore] public List<BaseSaveDTO> Records = new List<BaseSaveDTO>();
        public List<string> SentEmails = new List<string>();
        /// <summary>The identity server's user-info address, asked about tokens the data file does not know.</summary>
        [JsonIgnore] public string IdentityUrl;
        private int nextId = 1000;

        public static Store Load(string file = null)
        {
            file = file ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "backend-data.json");
            JObject json = JObject.Parse(File.ReadAllText(file));
            var store = json.ToObject<Store>();
            foreach (string name in new[] { "ContactGroups", "Contacts", "ContactPhones", "MessageTemplates", "StateSchedules", "StateScheduleTemplates", "RunPrograms" })
                foreach (JObject record in (json[name] as JArray ?? new JArray()).OfType<JObject>())
                    store.Records.Add((BaseSaveDTO)record.ToObject(RecordType(name)));
            store.nextId = Math.Max(store.nextId, store.Records.Select(r => r.ID).DefaultIfEmpty().Max() + 1);
            return store;
        }

        private static Type RecordType(string name)
        {
            switch (name)
            {
                case "ContactGroups": return typeof(ContactGroup);
                case "Contacts": return typeof(Contact);
                case "ContactPhones": return typeof(ContactPhone);
                case "MessageTemplates": return typeof(MessageTemplate);
                case "StateSchedules": return typeof(EmployeeStateSchedule);
                case "StateScheduleTemplates": return typeof(EmployeeStateScheduleTemplate);
                default: return typeof(RunProgramDTO);
            }
        }

        public int NewId()
        {
            lock (Gate)
                return nextId++;
        }

        /// <summary>The employee a token stands for: a token of the data file, or one the identity server vouches for.</summary>
        public Employee EmployeeOfToken(string token)
        {
            if (string.IsNullOrEmpty(token))
                return null;
            User user;
            lock (Gate)
                user = Users.FirstOrDefault(u => u.Token == token);
            if (user == null && IdentityUrl != null && AskIdentity(token) is int id)
                lock (Gate)
                    Users.Add(user = new User { Token = token, EmployeeID = id });
            lock (Gate)
                return user == null ? null : Employees.FirstOrDefault(e => e.ID == user.EmployeeID);
        }

        private int? AskIdentity(string token)
        {
            using (var http = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Get, IdentityUrl.TrimEnd('/') + "/connect/userinfo");
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                HttpResponseMessage response = http.SendAsync(request).GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                    return null;
                JObject claims = JObject.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                return int.TryParse((string)(claims["employee_id"] ?? claims["sub"]), out int id) ? id : (int?)null;
            }
        }

        public Extension Extension(int companyID, string number)
        {
            lock (Gate)
                return Extensions.FirstOrDefault(e => e.CompanyID == companyID && e.Number == number);
        }

        /// <summary>A queue by its number (the exchange's name of it) or its display name.</summary>
        public Queue Queue(int companyID, string queue)
        {
            lock (Gate)
                return Queues.FirstOrDefault(q => q.CompanyID == companyID && (q.Extension.ToString() == queue || q.Name == queue));
        }
    }
}
