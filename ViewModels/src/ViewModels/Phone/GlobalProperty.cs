/*
 * Holds the program-wide view state and raises change notifications through ObservableObject.
 * CurrentContext is created lazily on first use, and its DataContext backs the selected contact,
 * the company, the groups, the templates and the contacts. Each search flag and SearchTxt calls
 * UpdateElements, which tells the view to re-read Elements. Elements rebuilds either the root
 * groups or a single result group and sets SearchCount as it does so. Choosing a default phone
 * runs SetDefaultPhoneItem, then CheckPhoneType, which picks the CommandCenter, then
 * UpdateConnectionMethod. The rest fills message tags and maps enum values to and from their
 * Description text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Communicator.Commands;
using GalaSoft.MvvmLight;
using Helpers;
using Models;
using Models.Interfaces;
using ViewModels.Handlers;
using Company = Models.Company;
using Employee = Communicator.Services.DTO.Employee;
using MessageTemplate = Models.MessageTemplate;

namespace ViewModels.Globals
{
    /// <summary>The state the whole program shares: the user, the company and contact in use, the tree and its search.</summary>
    public class GlobalProperty : ObservableObject, IGlobalProperty
    {
        /// <summary>
        /// Backs Username and Autologin and is handed to the ContextCenter when it is created.
        /// </summary>
        private readonly IUserSettings _userSettings;
        private IContextCenter _currentContext;
        private EmployeeElement _selectedContact, _switchboardSelectedContactElement;
        private IPhoneCommandCenter _commandCenter;
        private Employee _employee;
        private CommunicatorMode _mode;
        private string _searchTxt, _redialNumber, _title, _wlCompany, _wlProductName;
        /// <summary>
        /// Searching starts on names and numbers only; the other flags start off.
        /// </summary>
        private bool _searchOnName = true, _searchOnNumber = true, _searchOnTitle, _searchOnEmail, _searchOnMetaData;
        /// <summary>
        /// Phone connection starts true, so CheckPhoneType can choose a command center before
        /// anything sets it.
        /// </summary>
        private bool _searchIsEnable, _isLoadingComplated, _connectionToPhone = true, _isVirtualizing, _hasChanges;
        private int _searchCount;
        private IPhoneItem _selectedPhoneItem;
        private IGroupNode _selectedGroup;
        private ContactElement _contactToEdit;
        private Chat.Services.DTO.ChatMember.StateEnum _chatStatus;

        public GlobalProperty(IUserSettings userSettings)
        {
            _userSettings = userSettings;
        }

        /// <summary>
        /// The first access from any member builds the ContextCenter with this object, so even Data
        /// reads create it.
        /// </summary>
        public IContextCenter CurrentContext => _currentContext ?? (_currentContext = new ContextCenter(_userSettings, this));
        private IDataContext Data => CurrentContext.DataContext;

        public bool isRefreshInProgress { get; set; }
        /// <summary>
        /// Each pair is replaced as &lt;%Key%&gt; by ReplaceTagsForSMSandEmail.
        /// </summary>
        public Dictionary<string, string> SetVariables { get; set; } = new Dictionary<string, string>();
        public ObservableCollection<Functions> CurrentFunctions { get; set; } = new ObservableCollection<Functions>();
        public string Password { get; set; }

        public EmployeeElement SelectedContact
        {
            get => _selectedContact;
            // DataContext is written on every set. Set updates the field and raises a change only
            // when the value differs.
            set { Data.SelectedContact = value; Set(ref _selectedContact, value); }
        }

        public Company CurrentCompany
        {
            // Has no field of its own, and the setter raises a change even when the value is
            // unchanged.
            get => Data.CurrentCompany;
            set { Data.CurrentCompany = value; RaisePropertyChanged(); }
        }

        public IPhoneCommandCenter CommandCenter { get => _commandCenter; set => Set(ref _commandCenter, value); }

        /// <summary>The logged-in employee; setting it grants the functions the employee has.</summary>
        public Employee Employee
        {
            get => _employee;
            set
            {
                _employee = value;
                // The list is cleared and refilled, so a null employee or null Functions leaves no
                // access at all.
                CurrentFunctions.Clear();
                // Names are parsed ignoring case, and unparsable ones are skipped. A duplicate
                // such as "softphone" and "SOFTPHONE" is added only once. Enum.TryParse also
                // accepts numeric strings.
                foreach (string name in value?.Functions ?? new List<string>())
                    if (Enum.TryParse(name, true, out Functions function) && !CurrentFunctions.Contains(function))
                        CurrentFunctions.Add(function);
                RaisePropertyChanged();
            }
        }

        public CommunicatorMode Mode { get => _mode; set => Set(ref _mode, value); }

        /// <summary>
        /// Each flag re-raises Elements, so the tree re-filters as soon as it changes.
        /// </summary>
        public bool SearchOnMetaData { get => _searchOnMetaData; set { Set(ref _searchOnMetaData, value); UpdateElements(); } }
        public bool SearchOnTitle { get => _searchOnTitle; set { Set(ref _searchOnTitle, value); UpdateElements(); } }
        public bool SearchOnName { get => _searchOnName; set { Set(ref _searchOnName, value); UpdateElements(); } }
        public bool SearchOnEmail { get => _searchOnEmail; set { Set(ref _searchOnEmail, value); UpdateElements(); } }
        public bool SearchOnNumber { get => _searchOnNumber; set { Set(ref _searchOnNumber, value); UpdateElements(); } }

        public string SearchTxt
        {
            get => _searchTxt;
            set
            {
                Set(ref _searchTxt, value);
                // Whitespace-only or null text returns to Normal mode. The mode is set before
                // UpdateElements so that Elements sees it.
                Mode = string.IsNullOrWhiteSpace(value) ? CommunicatorMode.Normal : CommunicatorMode.Search;
                UpdateElements();
            }
        }

        public bool SearchIsEnable { get => _searchIsEnable; set => Set(ref _searchIsEnable, value); }
        public int SearchCount { get => _searchCount; set => Set(ref _searchCount, value); }
        /// <summary>
        /// Uses the SearchCount left by the last Elements read: 11 matches gives true, 10 gives
        /// false.
        /// </summary>
        public bool IsBigSearch => Mode == CommunicatorMode.Search && SearchCount > 10;

        /// <summary>The top groups of the tree; while searching, one group of the contacts that match.</summary>
        public IEnumerable<IGroupNode> Elements
        {
            get
            {
                // Outside search, only visible root groups (no parent) are shown, null entries
                // skipped, ordered by Order and copied to a list.
                if (Mode != CommunicatorMode.Search)
                    return Data.Groups.Where(g => g != null && g.Parent == null && !g.IsHidden).OrderBy(g => g.Order).ToList();
                // The text is trimmed, so " 101 " finds the same contacts as "101". Hidden
                // contacts are never shown.
                var found = new SearchResultGroup(Data, Data.ContactElements.Where(c => !c.IsHidden && Matches(c, SearchTxt.Trim())));
                // Setting this inside the getter raises its own change, which IsBigSearch depends
                // on.
                SearchCount = found.Members.Count;
                return new List<IGroupNode> { found };
            }
        }

        /// <summary>
        /// Lists the visible direct children of the conference group, or an empty list when there
        /// is none.
        /// </summary>
        public IEnumerable<IGroupNode> ConfrenceGroups => Data.ConferenceGroup == null ? new List<IGroupNode>()
            : Data.Groups.Where(g => g.Parent == Data.ConferenceGroup && !g.IsHidden).OrderBy(g => g.Order).ToList();

        /// <summary>
        /// Each enabled flag adds an OR branch that does a case-insensitive substring test in the
        /// current culture, and null fields never match. For example, "anders" with SearchOnName
        /// matches the name "Mette Andersen". The title search looks at phone item names. The
        /// metadata search applies only to ContactElement company names and addresses.
        /// </summary>
        private bool Matches(IContactNode contact, string text)
        {
            bool Has(string value) => value != null && value.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0;
            var phones = contact.PhonesAllMine;
            return (SearchOnName && Has(contact.Name))
                || (SearchOnNumber && phones.Any(p => Has(p.Extension) || Has(p.Mobile)))
                || (SearchOnTitle && phones.Any(p => Has(p.Name)))
                || (SearchOnEmail && ((contact as EmployeeElement)?.Email is string mail && Has(mail) || phones.Any(p => Has(p.Email))))
                || (SearchOnMetaData && contact is ContactElement custom && (Has(custom.DTO.CustomCompanyName) || Has(custom.DTO.Address)));
        }

        public string RedialNumber { get => _redialNumber; set => Set(ref _redialNumber, value); }

        /// <summary>
        /// Every set saves the settings at once.
        /// </summary>
        public string Username
        {
            get => _userSettings.Get(nameof(Username));
            set { _userSettings.Set(nameof(Username), value); _userSettings.Save(); RaisePropertyChanged(); }
        }

        public bool Autologin
        {
            // A missing or unparsable value reads as false. The value is stored as bool.ToString's
            // "True" or "False".
            get => bool.TryParse(_userSettings.Get(nameof(Autologin)), out bool on) && on;
            set { _userSettings.Set(nameof(Autologin), value.ToString()); _userSettings.Save(); RaisePropertyChanged(); }
        }

        public bool HasChanges { get => _hasChanges; set => Set(ref _hasChanges, value); }
        public bool IsLoadingComplated { get => _isLoadingComplated; set => Set(ref _isLoadingComplated, value); }
        public IPhoneItem SelectedPhoneItem { get => _selectedPhoneItem; set => Set(ref _selectedPhoneItem, value); }
        public IGroupNode SelectedGroup { get => _selectedGroup; set => Set(ref _selectedGroup, value); }
        public string Title { get => _title; set => Set(ref _title, value); }
        public string WlCompany { get => _wlCompany; set => Set(ref _wlCompany, value); }
        public string WlProductName { get => _wlProductName; set => Set(ref _wlProductName, value); }
        public bool ConnectionToPhone { get => _connectionToPhone; set => Set(ref _connectionToPhone, value); }
        public EmployeeElement SwitchboardSelectedContactElement { get => _switchboardSelectedContactElement; set => Set(ref _switchboardSelectedContactElement, value); }
        public ContactElement ContactToEdit { get => _contactToEdit; set => Set(ref _contactToEdit, value); }
        public Chat.Services.DTO.ChatMember.StateEnum ChatStatus { get => _chatStatus; set => Set(ref _chatStatus, value); }
        public bool IsVirtualizing { get => _isVirtualizing; set => Set(ref _isVirtualizing, value); }

        public IEnumerable<MessageTemplate> MessageTemplates => Data.MessageTemplates.OrderBy(t => t.DTO.Order).ToList();

        /// <summary>The templates for every location, and those for a location of the selected contact.</summary>
        public IEnumerable<MessageTemplate> LocationBasedMessageTemplates
        {
            get
            {
                // With no selected contact the list is empty, so only templates with no locations
                // pass.
                var locations = SelectedContact?.DTO.CompanyLocations.Select(l => l.ID).ToList() ?? new List<int>();
                // A template with no locations applies everywhere. Otherwise it needs one shared
                // location: a contact in locations 3 and 5 keeps a template for 5 and drops one
                // for 7 only.
                return MessageTemplates.Where(t => !t.DTO.Locations.Any() || t.DTO.Locations.Any(l => locations.Contains(l.LocationID))).ToList();
            }
        }

        public IEnumerable<StateTemplate> PrivateStateTemplateCollection => Data.StateTemplates.Where(t => !t.IsGlobal).OrderBy(t => t.Order).ToList();
        public IEnumerable<StateTemplate> GlobalStateTemplateCollection => Data.StateTemplates.Where(t => t.IsGlobal).OrderBy(t => t.Order).ToList();

        /// <summary>
        /// == true turns a missing setting chain (null) into false.
        /// </summary>
        public bool AlternativePhoneControl => CurrentContext.CurrentSettings?.EmployeeSetting?.AlternativePhoneControl == true;
        public bool HandleAllTransfersOnBackend => CurrentContext.CurrentSettings?.EmployeeSetting?.HandleAllTransfersOnBackend == true;

        public void UpdateElements()
        {
            RaisePropertyChanged(nameof(Elements));
            RaisePropertyChanged(nameof(IsBigSearch));
        }

        public void UpdateConfrences() => RaisePropertyChanged(nameof(ConfrenceGroups));

        /// <summary>Makes the phone the selected contact's default for calls, here and on the server.</summary>
        public void SetDefaultPhoneItem(IPhoneItem item)
        {
            // Does nothing without both an item and a selected contact.
            if (item == null || SelectedContact == null)
                return;
            SelectedContact.DefaultExtension = item;
            SelectedPhoneItem = item;
            // Only a desk phone, not a mobile, updates the company extension in the current
            // settings.
            if (!item.IsMobile && CurrentContext.CurrentSettings?.CurrentCompany != null)
                CurrentContext.CurrentSettings.CurrentCompany.Extension = item.ExtensionInt;
            // A failed server save is only logged. The local change and CheckPhoneType still
            // happen, and the server is called only for a saved contact (ID > 0) with a company
            // set.
            try
            {
                if (CurrentCompany != null && SelectedContact.ID > 0)
                    CurrentContext.CommunicatorHandler.SetDefaultExtension(CurrentCompany.Id, SelectedContact.ID, item.ExtensionMobile);
            }
            catch (Exception e)
            {
                Logger.LogError(e, nameof(SetDefaultPhoneItem));
            }
            // The command center is re-chosen, since it depends on the new default phone.
            CheckPhoneType();
        }

        /// <summary>Chooses how calls on the default phone are commanded: softphone, Snom phone over HTTP, or the exchange alone.</summary>
        public void CheckPhoneType()
        {
            IPhoneItem phone = SelectedContact?.DefaultExtension;
            try
            {
                // Tried in order: no phone, a mobile or no connection clears it. Next comes a
                // softphone, needing SOFTPHONE access, a company and softphone data. Then firmware
                // containing "snom" in any case, and otherwise none.
                if (phone == null || phone.IsMobile || !ConnectionToPhone)
                    CommandCenter = null;
                else if (HaveAccess(Functions.SOFTPHONE) && CurrentCompany != null && CurrentContext.CommunicatorHandler.GetSoftphoneData(phone.Extension) != null)
                    SetupSoftphone(CurrentCompany.Id.ToString(), phone.Extension);
                else if (phone.PhoneFirmware?.IndexOf("snom", StringComparison.OrdinalIgnoreCase) >= 0)
                    CommandCenter = new LoggingCommandCenter(new SnomCommandCenter());
                else
                    CommandCenter = null;
                // Runs after every choice, including null. An exception before this point skips it
                // and is only logged.
                UpdateConnectionMethod();
            }
            catch (Exception e)
            {
                Logger.LogError(e, nameof(CheckPhoneType));
            }
        }

        public void SetupSoftphone(string companyID, string extension)
        {
            // Wrapped in LoggingCommandCenter, as in the Snom branch.
            CommandCenter = new LoggingCommandCenter(new SoftphoneCommandCenter(companyID, extension));
        }

        public void Dispose()
        {
            // Creates the context first if it was never used.
            CurrentContext.Dispose();
        }

        public void RaisePropertyChangedMessageTemplate()
        {
            RaisePropertyChanged(nameof(MessageTemplates));
            RaisePropertyChanged(nameof(LocationBasedMessageTemplates));
        }

        public bool HaveAccess(Functions function) => CurrentFunctions.Contains(function);

        /// <summary>Fills in the user's own tags and the variables of the current call.</summary>
        public string ReplaceTagsForSMSandEmail(string sourceText)
        {
            // Null or empty text is returned unchanged.
            if (string.IsNullOrEmpty(sourceText))
                return sourceText;
            // The selected contact wins over the logged-in employee, and a missing value becomes
            // an empty string. The own number comes from the default phone only.
            string text = sourceText
                .Replace("<%OwnName%>", SelectedContact?.Name ?? Employee?.Name ?? "")
                .Replace("<%OwnNumber%>", SelectedContact?.DefaultExtension?.ExtensionMobile ?? "")
                .Replace("<%OwnEmail%>", SelectedContact?.Email ?? Employee?.Email ?? "");
            // Variables are applied after the fixed tags, so a variable named OwnName never takes
            // effect.
            foreach (var variable in SetVariables ?? new Dictionary<string, string>())
                text = text.Replace("<%" + variable.Key + "%>", variable.Value);
            return text;
        }

        public string ReplaceTags(string text, string callerNumber, string callerName, string callerId, DateTime datetime)
        {
            // A null text stays null through the ?. chain. Null caller values become empty
            // strings.
            return ReplaceTags(text, datetime)?
                .Replace("<%CallerNumber%>", callerNumber ?? "")
                .Replace("<%CallerName%>", callerName ?? "")
                .Replace("<%OwnCallerId%>", callerId ?? "");
        }

        public string ReplaceTags(string text, DateTime datetime)
        {
            // "g" gives the culture's short date with short time.
            return text?
                .Replace("<%DateTime%>", datetime.ToString("g"))
                .Replace("<%Date%>", datetime.ToShortDateString())
                .Replace("<%Time%>", datetime.ToShortTimeString());
        }

        public string GetDescription<T>(T EnumValue)
        {
            // Looks up the enum field by name. A null value looks up "" and returns null. A value
            // with no matching field, such as a combined flags value, falls back to ToString.
            var field = typeof(T).GetField(EnumValue?.ToString() ?? "");
            var attribute = field?.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
            return attribute?.Description ?? EnumValue?.ToString();
        }

        public List<string> GetAllDescriptions<T>() => Enum.GetValues(typeof(T)).Cast<T>().Select(v => GetDescription(v)).ToList();

        /// <summary>
        /// Compares exactly. When nothing matches it returns default(T), the zero value for an
        /// enum.
        /// </summary>
        public T GetFirstValueFromDescription<T>(string describtion)
            => Enum.GetValues(typeof(T)).Cast<T>().FirstOrDefault(v => GetDescription(v) == describtion);

        /// <summary>Stores the state templates (their order included) on the server.</summary>
        public void SaveStateTemplates()
        {
            // Iterates a snapshot. The server's returned DTO replaces the local one, and a null
            // result keeps the existing one.
            foreach (StateTemplate template in Data.StateTemplates.Snapshot())
                template.DTO = (Communicator.Services.DTO.EmployeeStateScheduleTemplate)CurrentContext.CommunicatorHandler.SaveDTO(template.DTO) ?? template.DTO;
        }

        public void RaiseStateTemplateCollections()
        {
            RaisePropertyChanged(nameof(PrivateStateTemplateCollection));
            RaisePropertyChanged(nameof(GlobalStateTemplateCollection));
        }

        public void RaiseIsVirtualizing() => RaisePropertyChanged(nameof(IsVirtualizing));

        public void UpdateConnectionMethod() => UpdateConnectionMethod(SelectedContact?.DefaultExtension, CommandCenter);

        public void UpdateConnectionMethod(IPhoneItem phone, IPhoneCommandCenter commandCenter)
        {
            try
            {
                // A fresh identifier is built on every call, and its failures are only logged.
                new PhoneConnectionIdentifier(CurrentContext, commandCenter).IdentifyConnectionMethod(phone);
            }
            catch (Exception e)
            {
                Logger.LogError(e, nameof(UpdateConnectionMethod));
            }
        }

        /// <summary>
        /// Each request uses a new HttpCommunicator.
        /// </summary>
        public Task<IHttpRequestResult> RunConfiguredWebRequestAsync(WebRequestInfo wri)
            => new HttpCommunicator().SendAsync(wri.Method, wri.Url, wri.Header, wri.Body);

        public Task<IHttpRequestResult<TResult>> RunConfiguredWebRequestAsync<TResult>(WebRequestInfo wri)
            => new HttpCommunicator().SendAsync<TResult>(wri.Method, wri.Url, wri.Header, wri.Body);

        /// <summary>The group the tree shows while searching: the contacts found.</summary>
        private class SearchResultGroup : Models.GroupNode<string>
        {
            /// <summary>
            /// Copied once in the constructor, so the matches are fixed for this result group.
            /// </summary>
            private readonly List<IContactNode> _found;

            /// <summary>
            /// "Search" becomes the DTO, which is also the Name. IsExpanded is set so results show
            /// open.
            /// </summary>
            public SearchResultGroup(IDataContext dataContext, IEnumerable<IContactNode> found) : base("Search", dataContext)
            {
                _found = found.ToList();
                IsExpanded = true;
            }

            public override int ID => 0;
            public override string Name { get => DTO; set => DTO = value; }
            /// <summary>
            /// The found contacts are this group's only children.
            /// </summary>
            protected override IEnumerable<ITreeNode> ChildNodes() => _found;
        }
    }
}
