// Stand-in for the back end's communicator data service (the real one sits beside the phone
// exchange): company data, contacts, states, templates, settings and logs live in memory; a save
// stores, a read returns what is stored, and changes reach the company's subscribed callbacks.
// A timer starts planned states when due and ends them when their planned end passes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using BackendService.Contracts.Enums.RunProgramSettings;
using Communicator.Services.Contracts;
using Communicator.Services.Contracts.CallBack;
using Communicator.Services.DTO;
using Communicator.Services.DTO.RunProgramDTOs;

namespace BackendStandIn
{
    public partial class BackendServices : ICommunicatorDataService, IDisposable
    {
        private readonly Host host;
        private readonly Timer timer;
        private readonly HashSet<int> startedSchedules = new HashSet<int>(), endedEntries = new HashSet<int>();

        public void Dispose() => timer.Dispose();

        private List<T> Read<T>(Func<T, bool> where, IEnumerable<T> from = null)
        {
            lock (Store.Gate)
                return (from ?? Store.Records.OfType<T>()).Where(where).ToList();
        }

        void ICommunicatorDataService.SubscribeToCompany(int companyID)
        {
            _ = Me;
            AddSubscriber(companyID);
        }

        public void UnsubscribeToCompany(int companyID) => RemoveSubscriber(companyID);

        public Employee Login() => WithState(Me);

        private Employee WithState(Employee e)
        {
            e.StateEntry = GetCurrentStateEntry(e.ID);
            return e;
        }

        private string Address(int serviceType)
        {
            lock (Store.Gate)
                return Store.ServicePaths.TryGetValue(serviceType.ToString(), out string path) ? host.BaseAddress + "/" + path : null;
        }

        public Dictionary<string, int> GetPriorities(int serviceType, int? companyID)
        {
            string address = Address(serviceType);
            return address == null ? new Dictionary<string, int>() : new Dictionary<string, int> { [address] = 0 };
        }

        public List<string> GetServicePaths(int serviceType) => GetPriorities(serviceType, null).Keys.ToList();

        public List<Company> GetCompanies() => Me == null ? null : Read<Company>(c => true, Store.Companies);
        public List<CompanyLocation> GetCompanyLocations(int companyID) => Read<CompanyLocation>(l => l.CompanyID == companyID, Store.Locations);
        public List<Employee> GetEmployees(int companyID) => Read<Employee>(e => e.CompanyID == companyID, Store.Employees).Select(WithState).ToList();
        public List<PhoneItem> GetPhoneItems(int companyID) => Read<PhoneItem>(p => p.CompanyID == companyID, Store.Phones);
        public List<PhoneItem> GetSharedMobiles(int companyID) => Read<PhoneItem>(p => p.CompanyID == companyID, Store.SharedMobiles);
        public List<Queue> GetQueues(int companyID) => Read<Queue>(q => q.CompanyID == companyID, Store.Queues);

        /// <summary>The company's speed-dial books (extension: the caller's phone, which must be the company's).</summary>
        public List<SpeedDialPhoneBook> GetSpeedDials(int companyID, int extension)
        {
            lock (Store.Gate)
                return Store.SpeedDials.TryGetValue(companyID, out var books) ? books.ToList() : new List<SpeedDialPhoneBook>();
        }

        /// <summary>The company's shared groups and the caller's own, each with its contacts and their phones.</summary>
        public List<ContactGroup> GetContactGroups(int companyID)
        {
            int me = Me.ID;
            lock (Store.Gate)
                return Read<ContactGroup>(g => g.CompanyID == companyID && (g.EmployeeID == null || g.EmployeeID == me)).Select(Compose).ToList();
        }

        private ContactGroup Compose(ContactGroup g)
        {
            g.Contacts = Store.Records.OfType<Contact>().Where(c => c.ContactGroupID == g.ID).Select(Compose).ToList();
            return g;
        }

        private Contact Compose(Contact c)
        {
            c.Phones = Store.Records.OfType<ContactPhone>().Where(p => p.ContactID == c.ID).ToList();
            return c;
        }

        public string GetDefaultExtension(int companyID, int employeeID)
        {
            lock (Store.Gate)
                return Store.DefaultExtensions.FirstOrDefault(d => d.CompanyID == companyID && d.EmployeeID == employeeID)?.Extension.ToString();
        }

        public string AllwaysGetDefaultExtension(int companyID, int employeeID) => GetDefaultExtension(companyID, employeeID)
            ?? Read<PhoneItem>(p => p.CompanyID == companyID && p.EmployeeID == employeeID && !p.IsDDI && !p.IsSpeeddial && !p.IsExternalMobile && p.Extension != null, Store.Phones).FirstOrDefault()?.Extension;

        public bool SetDefaultExtension(int companyID, int employeeID, string defaultExtension)
        {
            if (!int.TryParse(defaultExtension, out int number) || !Read<PhoneItem>(p => p.CompanyID == companyID && p.Extension == defaultExtension, Store.Phones).Any())
                return false;
            var change = new DefaultExtension { CompanyID = companyID, EmployeeID = employeeID, Extension = number };
            lock (Store.Gate)
            {
                Store.DefaultExtensions.RemoveAll(d => d.CompanyID == companyID && d.EmployeeID == employeeID);
                Store.DefaultExtensions.Add(change);
            }
            Publish<ICommunicatorCallback>(companyID, c => c.DefaultExtensionChange(change));
            return true;
        }

        /// <summary>The employee's mobile: an external mobile phone item of the employee, else a mobile number of the employee's phones.</summary>
        public string GetDefaultMobile(int companyID, int employeeID)
        {
            var phones = Read<PhoneItem>(p => p.CompanyID == companyID && p.EmployeeID == employeeID, Store.Phones);
            return phones.FirstOrDefault(p => p.IsExternalMobile)?.Number
                ?? phones.SelectMany(p => p.PhoneNumbers).FirstOrDefault(n => n.PhoneType == PhoneType.Mobile)?.Number;
        }

        public Softphone GetSoftphone(int companyID, string extension) =>
            Store.Extension(companyID, extension) == null ? null : Read<Softphone>(s => s.Extension == extension, Store.Softphones).FirstOrDefault();

        /// <summary>Stores each record (a new one gets an ID; a contact group's contacts and a contact's phones are stored with it) and tells the company of changed contacts.</summary>
        public List<BaseSaveDTO> Save(List<BaseSaveDTO> dtos)
        {
            _ = Me;
            var saved = new List<BaseSaveDTO>();
            var contacts = new List<Contact>();
            lock (Store.Gate)
            {
                foreach (BaseSaveDTO dto in dtos ?? new List<BaseSaveDTO>())
                {
                    if (dto.Tombstone != null)
                        Delete(dto);
                    else
                        saved.Add(Put(dto, contacts));
                }
                saved = saved.Select(d => d is ContactGroup g ? Compose(g) : d is Contact c ? Compose(c) : d).ToList();
            }
            foreach (Contact c in contacts)
                Publish<ICommunicatorCallback>(c.CompanyID, cb => cb.ContactUpdate(c));
            return saved;
        }

        private BaseSaveDTO Put(BaseSaveDTO dto, List<Contact> contacts)
        {
            if (dto.ID == 0)
                dto.ID = Store.NewId();
            Store.Records.RemoveAll(r => r.GetType() == dto.GetType() && r.ID == dto.ID);
            Store.Records.Add(dto);
            switch (dto)
            {
                case ContactGroup g:
                    foreach (Contact c in g.Contacts ?? new List<Contact>())
                    {
                        c.ContactGroupID = g.ID;
                        c.CompanyID = g.CompanyID;
                        Put(c, contacts);
                    }
                    break;
                case Contact c:
                    foreach (ContactPhone p in c.Phones ?? new List<ContactPhone>())
                    {
                        p.ContactID = c.ID;
                        p.CompanyID = c.CompanyID;
                        Put(p, contacts);
                    }
                    contacts.Add(c);
                    break;
                case MessageTemplate t:
                    t.Locations.ForEach(l => { l.MessageTemplateID = t.ID; l.ID = l.ID == 0 ? Store.NewId() : l.ID; });
                    break;
                case RunProgramDTO r:
                    r.Employees.ForEach(e => { e.RunProgramID = r.ID; e.ID = e.ID == 0 ? Store.NewId() : e.ID; });
                    r.Locations.ForEach(l => { l.RunProgramID = r.ID; l.ID = l.ID == 0 ? Store.NewId() : l.ID; });
                    break;
            }
            return dto;
        }

        /// <summary>Deletes stored records (a group with its contacts, a contact with its phones) and tells the company of deleted contacts.</summary>
        public void Remove(List<BaseSaveDTO> dtos)
        {
            _ = Me;
            var deleted = new List<Contact>();
            lock (Store.Gate)
                foreach (BaseSaveDTO dto in dtos ?? new List<BaseSaveDTO>())
                    deleted.AddRange(Delete(dto));
            foreach (Contact c in deleted)
                Publish<ICommunicatorCallback>(c.CompanyID, cb => cb.ContactDeleted(c.ID));
        }

        private List<Contact> Delete(BaseSaveDTO dto)
        {
            var stored = Store.Records.Where(r => r.GetType() == dto.GetType() && r.ID == dto.ID).ToList();
            var deleted = stored.OfType<Contact>().ToList();
            foreach (BaseSaveDTO r in stored)
            {
                Store.Records.Remove(r);
                if (r is ContactGroup g)
                    Store.Records.OfType<Contact>().Where(c => c.ContactGroupID == g.ID).ToList().ForEach(c => deleted.AddRange(Delete(c)));
                if (r is Contact contact)
                    Store.Records.RemoveAll(p => p is ContactPhone phone && phone.ContactID == contact.ID);
            }
            return deleted;
        }

        public List<EmployeeState> GetEmployeeStates() => Read<EmployeeState>(s => true, Store.States);
        public List<PhoneAction> GetPhoneActions() => Read<PhoneAction>(a => true, Store.PhoneActions);

        public bool SetEmployeeState(int companyID, int employeeID, int stateID) =>
            NewState(new EmployeeStateEntry { CompanyID = companyID, EmployeeID = employeeID, StateID = stateID }) != null;

        /// <summary>Ends the employee's current state and starts entry now, telling the company.</summary>
        private EmployeeStateEntry NewState(EmployeeStateEntry entry)
        {
            lock (Store.Gate)
            {
                EmployeeState state = Store.States.FirstOrDefault(s => s.ID == entry.StateID);
                if (state == null || !Store.Employees.Any(e => e.ID == entry.EmployeeID && e.CompanyID == entry.CompanyID))
                    return null;
                DateTime now = DateTime.UtcNow;
                Store.StateEntries.Where(e => e.EmployeeID == entry.EmployeeID && e.EndTime == null).ToList().ForEach(e => e.EndTime = now);
                entry.ID = Store.NewId();
                entry.StartTime = now;
                entry.Description = entry.Description ?? state.Name;
                Store.StateEntries.Add(entry);
            }
            Publish<ICommunicatorCallback>(entry.CompanyID, c => c.EmployeeStateChange(entry));
            return entry;
        }

        public EmployeeStateEntry GetCurrentStateEntry(int employeeID)
        {
            lock (Store.Gate)
                return Store.StateEntries.Where(e => e.EmployeeID == employeeID && e.EndTime == null).OrderBy(e => e.StartTime).LastOrDefault();
        }

        public bool PostponeEmployeeState(int stateID, DateTime newEndTime)
        {
            EmployeeStateEntry entry;
            lock (Store.Gate)
            {
                entry = Store.StateEntries.FirstOrDefault(e => e.ID == stateID && e.EndTime == null);
                if (entry == null)
                    return false;
                entry.PlannedEndTime = newEndTime.ToUniversalTime();
                endedEntries.Remove(entry.ID);
            }
            Publish<ICommunicatorCallback>(entry.CompanyID, c => c.EmployeeStateChange(entry));
            return true;
        }

        public List<EmployeeStateSchedule> GetStateSchedules(int companyID, int employeeID) => Read<EmployeeStateSchedule>(s => s.CompanyID == companyID && s.EmployeeID == employeeID);

        /// <summary>Stores the schedule, its planned times moved by the difference between the server's clock and the client's.</summary>
        public bool SaveEmployeeStateSchedule(EmployeeStateSchedule schedule, DateTime clientTime)
        {
            if (schedule == null)
                return false;
            TimeSpan skew = DateTime.UtcNow - clientTime.ToUniversalTime();
            if (Math.Abs(skew.TotalSeconds) > 60)
            {
                schedule.PlannedStartTime += skew;
                schedule.PlannedEndTime += skew;
            }
            schedule.NextStartUTC = schedule.PlannedStartTime;
            Save(new List<BaseSaveDTO> { schedule });
            lock (Store.Gate)
                startedSchedules.Remove(schedule.ID);
            return true;
        }

        public List<EmployeeStateScheduleTemplate> GetStateScheduleTemplates(int companyID, int employeeID) =>
            Read<EmployeeStateScheduleTemplate>(t => t.CompanyID == companyID && (t.EmployeeID == null || t.EmployeeID == employeeID)).OrderBy(t => t.Order).ToList();

        public List<EmployeeStateEntry> GetStateHistory(int companyID, int employeeID, DateTime from, DateTime to) => GetStateHistories(companyID, new List<int> { employeeID }, from, to);

        public List<EmployeeStateEntry> GetStateHistories(int companyID, List<int> employeeIDs, DateTime from, DateTime to) =>
            Read<EmployeeStateEntry>(e => e.CompanyID == companyID && employeeIDs.Contains(e.EmployeeID) && e.StartTime <= to && (e.EndTime ?? DateTime.MaxValue) >= from, Store.StateEntries)
                .OrderBy(e => e.StartTime).ToList();

        private List<int> LocationsOf(int employeeID)
        {
            lock (Store.Gate)
                return Store.Employees.Where(e => e.ID == employeeID).SelectMany(e => e.CompanyLocations).Select(l => l.ID).ToList();
        }

        /// <summary>The employee's own templates, and the shared ones of the company or of the employee's locations.</summary>
        public List<MessageTemplate> GetMessageTemplatesWithLocationsByEmployeeID(int companyID, int employeeID)
        {
            var mine = LocationsOf(employeeID);
            return Read<MessageTemplate>(t => t.CompanyID == companyID && (t.EmployeeID == employeeID
                || t.EmployeeID == null && (t.Locations.Count == 0 || t.Locations.Any(l => mine.Contains(l.LocationID))))).OrderBy(t => t.Order).ToList();
        }

        /// <summary>The run programs that apply to the employee by their scope.</summary>
        public List<RunProgramDTO> GetRunProgramsWithLocationsByEmployeeID(int companyID, int employeeID)
        {
            var mine = LocationsOf(employeeID);
            return Read<RunProgramDTO>(r => r.CompanyID == companyID && (r.ScopeType == ScopeType.Personal ? r.EmployeeID == employeeID
                : r.ScopeType == ScopeType.Employees ? r.EmployeeID == employeeID || r.Employees.Any(e => e.EmployeeID == employeeID)
                : r.Locations.Any(l => mine.Contains(l.LocationID)))).OrderBy(r => r.Order).ToList();
        }

        public List<SMSBatch> GetSMSBatches(int companyID, int take, int skip) =>
            Read<SMSBatch>(s => s.CompanyID == companyID, Store.SMSBatches).OrderByDescending(s => s.SentTime).Skip(skip).Take(take).ToList();

        public List<MessageLog> GetMessageLogs(int companyID) => Read<MessageLog>(m => m.CompanyID == companyID, Store.MessageLogs).OrderByDescending(m => m.Time).ToList();

        /// <summary>Keeps the mail in Store.SentEmails: the stand-in sends no mail.</summary>
        public bool SendEmail(int companyID, string subject, string message, string from, string to)
        {
            if (string.IsNullOrWhiteSpace(to))
                return false;
            lock (Store.Gate)
                Store.SentEmails.Add($"{companyID}|{from}|{to}|{subject}|{message}");
            return true;
        }

        public List<CDR> GetCDR(int companyID, string extension, int take, int skip) => GetCDRByDirection(companyID, extension, take, skip, 0);

        public List<CDR> GetCDRByDirection(int companyID, string extension, int take, int skip, int direction) =>
            Read<CDR>(c => c.CompanyID == companyID && (direction != 2 && c.Src == extension || direction != 1 && c.Dst == extension), Store.CDRs)
                .OrderByDescending(c => c.Starttime).Skip(skip).Take(take).ToList();

        public List<CalendarEvent> GetCalendarEventsForCompany(int companyID, DateTime startTime, DateTime endTime)
        {
            var staff = Read<Employee>(e => e.CompanyID == companyID, Store.Employees).Select(e => e.ID).ToList();
            return Read<CalendarEvent>(e => staff.Contains(e.EmployeeID) && e.StartTime < endTime && e.EndTime > startTime, Store.CalendarEvents);
        }

        public List<Holiday> GetHolidays(string language)
        {
            lock (Store.Gate)
                return Store.Holidays.TryGetValue(language ?? "", out var days) ? days.ToList() : new List<Holiday>();
        }

        public List<TranslationLine> GetTranslations(string language) => Read<TranslationLine>(t => t.Language == language, Store.Translations);

        public List<DeepdeskInfos> GetDeepdeskInfos()
        {
            var staff = GetEmployees(Me.CompanyID).Select(e => e.ID).ToList();
            return Read<DeepdeskInfos>(d => staff.Contains(d.EmployeeID), Store.DeepdeskInfos);
        }

        public SettingGroup LoadEmployeeSettings()
        {
            int me = Me.ID;
            lock (Store.Gate)
                return Store.Settings.TryGetValue(me, out var root) ? root : null;
        }

        public bool SaveSettings(SettingGroup root)
        {
            int me = Me.ID;
            lock (Store.Gate)
                Store.Settings[me] = root;
            return root != null;
        }

        public bool DeleteAllSettings()
        {
            int me = Me.ID;
            lock (Store.Gate)
                return Store.Settings.Remove(me);
        }

        /// <summary>Starts the schedules that are due (once: recurrences are not followed), and tells of (and for Interval, ends) the states whose planned end passed.</summary>
        private void Tick()
        {
            DateTime now = DateTime.UtcNow;
            List<EmployeeStateSchedule> due;
            List<EmployeeStateEntry> ending;
            lock (Store.Gate)
            {
                due = Store.Records.OfType<EmployeeStateSchedule>().Where(s => (s.NextStartUTC ?? s.PlannedStartTime) <= now && startedSchedules.Add(s.ID)).ToList();
                ending = Store.StateEntries.Where(e => e.EndTime == null && e.PlannedEndTime <= now && endedEntries.Add(e.ID)).ToList();
            }
            foreach (var s in due)
                NewState(new EmployeeStateEntry
                {
                    CompanyID = s.CompanyID, EmployeeID = s.EmployeeID, StateID = s.StartStateID, Description = s.Description,
                    PlannedEndTime = s.PlannedEndTime, EndStrategy = s.EndStrategy, EndStateID = s.EndStateID
                });
            foreach (var e in ending)
            {
                Publish<ICommunicatorCallback>(e.CompanyID, c => c.EmployeeStateEnd(e));
                int? next = e.EndStateID ?? Read<EmployeeState>(s => s.IsDefault, Store.States).FirstOrDefault()?.ID;
                if (e.EndStrategy == StateEndStrategy.Interval && next != null)
                    NewState(new EmployeeStateEntry { CompanyID = e.CompanyID, EmployeeID = e.EmployeeID, StateID = next.Value });
            }
        }
    }
}
