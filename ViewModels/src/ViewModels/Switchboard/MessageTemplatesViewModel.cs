/*
 * SMS / mail templates: list, new, edit (name, subject, text with tags, company-wide or personal,
 * limited to locations, or written for chosen employees), delete; saved on the server.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Helpers;
using Models;
using ViewModels.Globals;
using MessageTemplate = Models.MessageTemplate;
using MessageTemplateDTO = Communicator.Services.DTO.MessageTemplate;

namespace ViewModels.Switchboard
{
    /// <summary>
    /// Backs the template list window and its edit window. OpenEditor copies a template into the
    /// editable properties; Save validates them, writes one or more DTOs through the communicator
    /// handler, reloads the templates and notifies listeners; Delete removes the selected template.
    /// The view supplies the window and check-combo actions, and each is called with ?., so an
    /// unset action is skipped.
    /// </summary>
    public class MessageTemplatesViewModel : ViewModelBase
    {
        /// <summary>
        /// Save passes the whole view model to it; the list it returns becomes Errors, and any
        /// entry blocks saving.
        /// </summary>
        private readonly IMessageTemplateValidator validator;
        private MessageTemplate _selectedTemplate;
        /// <summary>
        /// Null marks a new template, which gives the DTO ID 0, appends it at the end of the order,
        /// and allows writing it for several employees.
        /// </summary>
        private MessageTemplate _editedTemplate;
        private string _name, _subject, _text;
        private bool _isCompanyTemplate;
        private List<string> _errors = new List<string>();
        private ObservableCollection<CompanyLocationNode> _selectedCompanyLocations = new ObservableCollection<CompanyLocationNode>();
        private ObservableCollection<EmployeeElement> _selectedEmployees = new ObservableCollection<EmployeeElement>();
        private RelayCommand _newCommand, _editCommand, _deleteCommand, _saveCommand, _cancelCommand, _closeCommand;
        private RelayCommand<string> _addTagCommand;

        public MessageTemplatesViewModel(IGlobalProperty globalProperty, IMessageTemplateValidator validator)
        {
            GlobalProperty = globalProperty;
            this.validator = validator;
        }

        public IGlobalProperty GlobalProperty { get; }
        private IDataContext DataContext => GlobalProperty.CurrentContext.DataContext;

        public IEnumerable<MessageTemplate> Templates => GlobalProperty.MessageTemplates;
        public MessageTemplate SelectedTemplate { get => _selectedTemplate; set => Set(ref _selectedTemplate, value); }
        /// <summary>The template in the edit window; null for a new one.</summary>
        public MessageTemplate EditedTemplate { get => _editedTemplate; private set => Set(ref _editedTemplate, value); }

        public string Name { get => _name; set => Set(ref _name, value); }
        public string Subject { get => _subject; set => Set(ref _subject, value); }
        public string Text { get => _text; set => Set(ref _text, value); }
        /// <summary>Shared with the company (or with the chosen locations); else the user's own.</summary>
        public bool IsCompanyTemplate { get => _isCompanyTemplate; set => Set(ref _isCompanyTemplate, value); }
        /// <summary>
        /// Save relies on this too: without the right, chosen employees are ignored and only one
        /// template is written.
        /// </summary>
        public bool CanEditCompanyTemplates => GlobalProperty.HaveAccess(Functions.TemplateCompanyWideWriteEdit);
        public List<string> Errors { get => _errors; private set => Set(ref _errors, value); }

        public IEnumerable<CompanyLocationNode> CompanyLocations => DataContext.Locations.ToList();
        /// <summary>The edit window's check-combo holds these very lists (bound two-way).</summary>
        public ObservableCollection<CompanyLocationNode> SelectedCompanyLocations { get => _selectedCompanyLocations; set => Set(ref _selectedCompanyLocations, value); }
        /// <summary>The employees the search found (the chosen ones stay in it).</summary>
        public ObservableCollection<EmployeeElement> EmployeeList { get; } = new ObservableCollection<EmployeeElement>();
        /// <summary>A new template is written once for each of these employees.</summary>
        public ObservableCollection<EmployeeElement> SelectedEmployees { get => _selectedEmployees; set => Set(ref _selectedEmployees, value); }

        public Action OpenEditWindowAction { get; set; }
        public Action CloseWindowAction { get; set; }
        public Action CloseEditWindowAction { get; set; }
        public Action<string> AddPrefixAction { get; set; }
        public Action ClearSelectedCompanyLocations { get; set; }
        public Action ClearSelectedEmployees { get; set; }
        public Action UpdateSelectedCompanyList { get; set; }

        public RelayCommand NewCommand => _newCommand ??= new RelayCommand(() => OpenEditor(null));
        public RelayCommand EditCommand => _editCommand ??= new RelayCommand(() => OpenEditor(SelectedTemplate), () => SelectedTemplate != null);
        public RelayCommand DeleteCommand => _deleteCommand ??= new RelayCommand(Delete, () => SelectedTemplate != null);
        public RelayCommand SaveCommand => _saveCommand ??= new RelayCommand(async () => await Save());
        public RelayCommand CancelCommand => _cancelCommand ??= new RelayCommand(() => CloseEditWindowAction?.Invoke());
        public RelayCommand CloseCommand => _closeCommand ??= new RelayCommand(() => CloseWindowAction?.Invoke());
        /// <summary>Puts a tag ([CallerName], [Date], ...) into the text at the caret.</summary>
        public RelayCommand<string> AddTagCommand => _addTagCommand ??= new RelayCommand<string>(tag => AddPrefixAction?.Invoke(tag));

        public void OpenEditor(MessageTemplate template)
        {
            EditedTemplate = template;
            Name = template?.DTO.Name;
            Subject = template?.DTO.Subject;
            Text = template?.DTO.Text;
            // A new template starts out personal; an existing one counts as company-wide exactly
            // when it has no EmployeeID.
            IsCompanyTemplate = template != null && template.DTO.EmployeeID == null;
            Errors = new List<string>();
            // Each selection list is cleared before the view's own reset action runs, so the
            // check-combos and these collections start empty together.
            SelectedCompanyLocations.Clear();
            ClearSelectedCompanyLocations?.Invoke();
            SelectedEmployees.Clear();
            ClearSelectedEmployees?.Invoke();
            // This runs after SelectedEmployees was cleared, so it leaves EmployeeList empty as
            // well.
            ClearEmployeeList();
            if (template != null)
                DataContext.Locations.Where(l => template.DTO.Locations.Any(t => t.LocationID == l.ID)).ToList().ForEach(SelectedCompanyLocations.Add);
            UpdateSelectedCompanyList?.Invoke();
            OpenEditWindowAction?.Invoke();
        }

        /// <summary>Checks, then stores the edited template (one per chosen employee when new); false when it is refused.</summary>
        public async Task<bool> Save()
        {
            // Validation comes first; on any error the edit window stays open and shows the
            // messages.
            Errors = validator.Validate(this);
            if (Errors.Any())
                return false;
            try
            {
                var handler = GlobalProperty.CurrentContext.CommunicatorHandler;
                // Worked cases: a new template with three chosen employees and the company right
                // gives three owners, their IDs. Otherwise there is one owner: null when the
                // template is company-wide, else the edited template's owner, else the current
                // user. Editing someone else's personal template therefore keeps it theirs, and
                // chosen employees take precedence over the company checkbox.
                var owners = EditedTemplate == null && SelectedEmployees.Any() && CanEditCompanyTemplates
                    ? SelectedEmployees.Select(e => (int?)e.ID).ToList()
                    : new List<int?> { IsCompanyTemplate ? null : EditedTemplate?.DTO.EmployeeID ?? GlobalProperty.Employee?.ID };
                var dtos = owners.Select(NewDTO).ToList();
                // The saves run one after another on a pool thread; if one throws, those before it
                // stay stored and the catch reports the whole save as failed.
                await Task.Run(() => dtos.ForEach(d => handler.SaveDTO(d)));
                // The list is reloaded from the server rather than patched locally, so it reflects
                // the server before listeners are told.
                await handler.GetMessageTemplates();
                GlobalProperty.RaisePropertyChangedMessageTemplate();
                RaisePropertyChanged(nameof(Templates));
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "MessageTemplatesViewModel.Save()");
                Errors = new List<string> { StaticTranslations.Instance.Translate("The template could not be saved") };
                return false;
            }
            // Reached only on success; a failure returns above and leaves the editor open.
            CloseEditWindowAction?.Invoke();
            return true;
        }

        public void FilterEmployeeList(string text)
        {
            // Matches a case-insensitive substring of the name or email, among employees only; an
            // empty text matches every employee, since IndexOf with an empty string returns 0.
            var found = DataContext.ContactElements.OfType<EmployeeElement>()
                .Where(e => e.IsEmployee && ((e.Name ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 || (e.Email ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0));
            ClearEmployeeList();
            // The chosen employees kept by ClearEmployeeList stay first; matches are appended in
            // name order, skipping any already listed.
            foreach (var employee in found.Where(e => !EmployeeList.Contains(e)).OrderBy(e => e.Name))
                EmployeeList.Add(employee);
        }

        /// <summary>Drops the search result, keeping the chosen employees (the check-combo lets go of them when its list is cleared).</summary>
        public void ClearEmployeeList()
        {
            // The snapshot is taken before clearing. For example, with A and B chosen, if clearing
            // drops B from the selection, the list is refilled with A and B and Except adds B
            // back.
            var chosen = SelectedEmployees.ToList();
            EmployeeList.Clear();
            chosen.ForEach(EmployeeList.Add);
            chosen.Except(SelectedEmployees).ToList().ForEach(SelectedEmployees.Add);
        }

        /// <summary>
        /// The selection collections change in place, which raises no change for the properties
        /// themselves; this re-announces both so that bindings re-read them.
        /// </summary>
        public void RaiseSelectedList()
        {
            RaisePropertyChanged(nameof(SelectedCompanyLocations));
            RaisePropertyChanged(nameof(SelectedEmployees));
        }

        private MessageTemplateDTO NewDTO(int? employeeID)
        {
            // ID 0 asks for a new record. Order keeps an edited template's place or appends: with
            // four templates a new one gets Order 4, and every per-employee copy gets the same
            // value. Name is trimmed, while subject and text are kept as typed.
            var dto = new MessageTemplateDTO
            {
                ID = EditedTemplate?.DTO.ID ?? 0,
                CompanyID = DataContext.CurrentCompany.Id,
                EmployeeID = employeeID,
                Name = Name.Trim(),
                Subject = Subject,
                Text = Text,
                Order = EditedTemplate?.DTO.Order ?? Templates.Count(),
            };
            // Only company-wide DTOs carry locations; each link uses dto.ID, which is 0 for a new
            // template.
            if (employeeID == null)
                dto.Locations = SelectedCompanyLocations.Select(l => new Communicator.Services.DTO.MessageTemplateLocation { MessageTemplateID = dto.ID, LocationID = l.ID }).ToList();
            return dto;
        }

        private void Delete()
        {
            try
            {
                var handler = GlobalProperty.CurrentContext.CommunicatorHandler;
                // The server delete comes first; if it throws, the local list and selection stay
                // unchanged and the error is only logged.
                handler.RemoveDTO(SelectedTemplate.DTO);
                DataContext.MessageTemplates.Remove(SelectedTemplate);
                SelectedTemplate = null;
                GlobalProperty.RaisePropertyChangedMessageTemplate();
                RaisePropertyChanged(nameof(Templates));
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "MessageTemplatesViewModel.Delete()");
            }
        }
    }
}
