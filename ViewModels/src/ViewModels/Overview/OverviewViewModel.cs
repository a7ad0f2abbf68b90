/*
 * Holds four in-memory lists as the working copy of the wall: contact view models, queues, custom
 * cells and spanned cells. After each change it mirrors them into the Layout JSON of
 * OverviewLayoutSetting. LoadData rebuilds the lists from that JSON by matching stored contact and
 * queue IDs against the data context's loaded elements. SaveData stores the JSON, sends the
 * settings to the server on a background task and can ask the window to redraw. The window
 * supplies its behaviour through the Action properties, and two messenger registrations let other
 * view models trigger a reload or add a custom cell. Only import and export carry the grid size
 * and switchboard flag inside the JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Helpers;
using Models;
using Models.Overview;
using Newtonsoft.Json;
using ViewModels.Globals;
using ViewModels.Handlers;
using ViewModels.Messages;

namespace ViewModels
{
    /// <summary>
    /// The overview wall: a grid of contact, queue and custom cells, some spanning several cells,
    /// kept in the company's Overview settings; the window draws it through GenerateGridAction.
    /// </summary>
    public class OverviewViewModel : ViewModelBase
    {
        /// <summary>
        /// File name that ExportOverview writes inside the chosen folder; an existing file is
        /// overwritten.
        /// </summary>
        public const string ExportFileName = "Overview.json";

        /// <summary>
        /// Cached wrapper over the company's Overview settings group, rebuilt by Settings when that
        /// group's DTO object changes.
        /// </summary>
        private OverviewLayoutSetting _settings;
        private string _script, _scriptErrors;
        private bool _useUserLayout;
        /// <summary>
        /// Commands are created lazily on first read and then reused.
        /// </summary>
        private RelayCommand _closeCommand, _fullscreenCommand, _saveScriptCommand, _openScriptHelperCommand, _importOverviewCommand, _exportOverviewCommand, _saveColorCodeCommand, _saveSettingsCommand, _editColorCodeCommand;
        private RelayCommand<int> _openSettingsCommand;
        private RelayCommand<object> _editScriptCommand;
        private RelayCommand<OverviewQueue> _openQueueSettingsCommand;

        public OverviewViewModel(IGlobalProperty globalProperty)
        {
            GlobalProperty = globalProperty;
            // The lists are rebuilt before the redraw, so the window draws from the fresh data.
            Messenger.Default.Register<OverviewLoadDataMessage>(this, m => { LoadData(); GenerateGridAction?.Invoke(); });
            Messenger.Default.Register<OverviewAddOverviewCustomMessage>(this, OnAddOverviewCustom);
        }

        public IGlobalProperty GlobalProperty { get; set; }

        /// <summary>
        /// Resolved through the current context on every access, so a context change is seen
        /// without rewiring.
        /// </summary>
        private IDataContext DataContext => GlobalProperty.CurrentContext.DataContext;
        private Models.Settings.OverviewSetting OverviewSetting => GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.Overview;

        /// <summary>Rows, columns and layout of the wall, in the same settings group as the other overview settings.</summary>
        public OverviewLayoutSetting Settings
        {
            get
            {
                var overview = OverviewSetting;
                // Compares DTO references: once the current company's Overview group is a
                // different object, a new wrapper is made over it; otherwise the same instance is
                // reused.
                if (_settings == null || _settings.DTO != overview.DTO)
                    _settings = new OverviewLayoutSetting(overview.DTO, overview.DataContext);
                return _settings;
            }
        }

        /// <summary>
        /// Plain lists with no change notification, so the window learns of changes only through
        /// GenerateGridAction.
        /// </summary>
        public List<OverviewContactViewModel> OverviewContactViewModels { get; } = new List<OverviewContactViewModel>();
        public List<OverviewQueue> OverviewQueues { get; } = new List<OverviewQueue>();
        public List<OverviewCustomViewModel> OverviewCustoms { get; } = new List<OverviewCustomViewModel>();
        public List<OverviewCell> OverviewCells { get; } = new List<OverviewCell>();

        /// <summary>True while the window is open: a reload of the company then reloads the wall.</summary>
        public bool IsActiv
        {
            get => DataContext.IsOverviewActive;
            // The flag lives on the data context rather than here; PropertyChanged is raised on
            // every set, even an unchanged one.
            set { DataContext.IsOverviewActive = value; RaisePropertyChanged(); }
        }

        public Action GenerateGridAction { get; set; }
        /// <summary>
        /// Window-supplied hooks, each invoked with ?., so an unset hook does nothing.
        /// </summary>
        public Action<int> OpenSettingsViewAction { get; set; }
        public Action PlaceOverview { get; set; }
        public Action CloseOverview { get; set; }
        public Action<bool> FullscreenAction { get; set; }
        public Action OpenScriptWindowAction { get; set; }
        public Action CloseScriptWindowAction { get; set; }
        public Action OpenScriptHelperWindowAction { get; set; }
        public Action OpenColorCodeWindowAction { get; set; }
        public Action CloseColorCodeWindowAction { get; set; }
        public Action ExportOverviewAction { get; set; }
        public Action ImportOverviewAction { get; set; }

        #region Layout script

        /// <summary>The item whose script is edited (one of the three is set).</summary>
        public OverviewQueue QueueScript { get; private set; }
        public OverviewContactViewModel ContactScript { get; private set; }
        public OverviewCustomViewModel CustomScript { get; private set; }
        /// <summary>The edited item: the script editor's preview is drawn from it.</summary>
        public object ScriptItem => (object)QueueScript ?? (object)ContactScript ?? CustomScript;

        /// <summary>The script in the editor; a change redraws the edited item (the editor's preview while it is open).</summary>
        public string Script
        {
            get => _script;
            // Redraws whichever item is being edited, trying queue, then contact, then custom;
            // with no item selected, a change redraws nothing.
            set { if (Set(ref _script, value)) (QueueScript?.GenerateGridAction ?? ContactScript?.GenerateGridAction ?? CustomScript?.GenerateGridAction)?.Invoke(); }
        }
        /// <summary>
        /// A non-empty value makes SaveScript refuse to save and show the text instead.
        /// </summary>
        public string ScriptErrors { get => _scriptErrors; set => Set(ref _scriptErrors, value); }
        /// <summary>
        /// Written back only to queues and contacts; custom cells do not take this flag.
        /// </summary>
        public bool UseUserLayout { get => _useUserLayout; set => Set(ref _useUserLayout, value); }

        /// <summary>
        /// The parameter is object because the same command serves queues, contacts and custom
        /// cells.
        /// </summary>
        public RelayCommand<object> EditScriptCommand => _editScriptCommand ??= new RelayCommand<object>(EditScript);
        public RelayCommand SaveScriptCommand => _saveScriptCommand ??= new RelayCommand(SaveScript);
        public RelayCommand OpenScriptHelperCommand => _openScriptHelperCommand ??= new RelayCommand(() => OpenScriptHelperWindowAction?.Invoke());

        public void EditScript(object item)
        {
            // Each as-cast yields null for the other types, so at most one of the three is set; an
            // unsupported item still clears any earlier selection before the return.
            QueueScript = item as OverviewQueue;
            ContactScript = item as OverviewContactViewModel;
            CustomScript = item as OverviewCustomViewModel;
            if (QueueScript == null && ContactScript == null && CustomScript == null) return;
            // Going through the Script setter redraws the selected item if the text differs from
            // the editor's previous text.
            Script = QueueScript?.Script ?? ContactScript?.Script ?? CustomScript?.Script;
            // A custom cell has no layout flag, so the editor shows true for it.
            UseUserLayout = QueueScript?.UseUserLayout ?? ContactScript?.UseUserLayout ?? true;
            // Errors left from an earlier edit are cleared so they cannot block saving this item.
            ScriptErrors = null;
            OpenScriptWindowAction?.Invoke();
        }

        /// <summary>Keeps the edited script on its item unless the script has errors, saves and redraws the wall.</summary>
        public void SaveScript()
        {
            // While errors are present nothing is written back, the item keeps its stored script
            // and the editor stays open.
            if (!string.IsNullOrEmpty(ScriptErrors))
            {
                MessageHandler.ShowExplamationMessage(StaticTranslations.Instance.Translate("Script"), ScriptErrors);
                return;
            }
            if (QueueScript != null) { QueueScript.Script = Script; QueueScript.UseUserLayout = UseUserLayout; }
            if (ContactScript != null) { ContactScript.Script = Script; ContactScript.UseUserLayout = UseUserLayout; }
            if (CustomScript != null) CustomScript.Script = Script;
            // The selection is cleared so later changes to Script no longer redraw this item.
            QueueScript = null;
            ContactScript = null;
            CustomScript = null;
            // Stores the layout with the new script, sends the settings and redraws the whole
            // wall.
            SaveData(true);
            CloseScriptWindowAction?.Invoke();
        }

        #endregion

        #region Window commands

        public RelayCommand<int> OpenSettingsCommand => _openSettingsCommand ??= new RelayCommand<int>(tab => OpenSettingsViewAction?.Invoke(tab));
        public RelayCommand CloseCommand => _closeCommand ??= new RelayCommand(() => CloseOverview?.Invoke());
        public RelayCommand FullscreenCommand => _fullscreenCommand ??= new RelayCommand(ToggleFullscreen);
        /// <summary>
        /// The queue item carries its own window-opening action; a null queue or an unset action
        /// does nothing.
        /// </summary>
        public RelayCommand<OverviewQueue> OpenQueueSettingsCommand => _openQueueSettingsCommand ??= new RelayCommand<OverviewQueue>(q => q?.OpenQueueSpecificWindow?.Invoke());
        public RelayCommand ImportOverviewCommand => _importOverviewCommand ??= new RelayCommand(() => ImportOverviewAction?.Invoke());
        public RelayCommand ExportOverviewCommand => _exportOverviewCommand ??= new RelayCommand(() => ExportOverviewAction?.Invoke());
        public RelayCommand SaveSettingsCommand => _saveSettingsCommand ??= new RelayCommand(() => SaveData(true));
        public RelayCommand EditColorCodeCommand => _editColorCodeCommand ??= new RelayCommand(() => OpenColorCodeWindowAction?.Invoke());
        /// <summary>
        /// Saves and redraws first, then closes the colour-code window.
        /// </summary>
        public RelayCommand SaveColorCodeCommand => _saveColorCodeCommand ??= new RelayCommand(() => { SaveData(true); CloseColorCodeWindowAction?.Invoke(); });

        public void ToggleFullscreen()
        {
            // A null stored value counts as not fullscreen, so the first toggle turns fullscreen
            // on.
            var fullscreen = !OverviewSetting.OverviewFullscreen.GetValueOrDefault();
            OverviewSetting.OverviewFullscreen = fullscreen;
            FullscreenAction?.Invoke(fullscreen);
            // Leaving fullscreen asks the window to restore its placement.
            if (!fullscreen) PlaceOverview?.Invoke();
        }

        #endregion

        #region Load and save

        /// <summary>Builds the wall's items from the stored layout and the loaded company data.</summary>
        public void LoadData()
        {
            // Parsing comes before clearing, so malformed JSON throws while the old lists are
            // still intact.
            var layout = ReadLayout(Settings.Layout);
            OverviewContactViewModels.Clear();
            OverviewQueues.Clear();
            OverviewCustoms.Clear();
            OverviewCells.Clear();

            // A stored contact must match on both ID and Type. An entry whose contact is not
            // loaded is skipped, and the next StoreLayout drops it from the settings.
            var contacts = DataContext.ContactElements.Snapshot();
            foreach (var entry in layout.Contacts)
            {
                var contact = contacts.FirstOrDefault(c => c.ID == entry.ID && c.Type == entry.Type);
                if (contact == null) continue;
                OverviewContactViewModels.Add(new OverviewContactViewModel(new OverviewContact(contact, entry.Column, entry.Row))
                {
                    Script = entry.Script,
                    UseUserLayout = entry.UseUserLayout
                });
            }

            var queues = DataContext.QueueElements.Snapshot();
            foreach (var entry in layout.Queues)
            {
                // Queues match on ID only; unmatched entries are dropped in the same way.
                var queue = queues.FirstOrDefault(q => q.ID == entry.ID);
                if (queue == null) continue;
                OverviewQueues.Add(new OverviewQueue(queue)
                {
                    Column = entry.Column,
                    Row = entry.Row,
                    Script = entry.Script,
                    UseUserLayout = entry.UseUserLayout,
                    ShowAdvancedQueueView = entry.ShowAdvancedQueueView
                });
            }

            foreach (var entry in layout.Customs)
            {
                // Custom cells are rebuilt from the name alone, each with a new
                // OverviewCustomSetting on the data context; with no lookup, every stored custom
                // entry comes back.
                var info = new CustomOverviewInfo(new OverviewCustomSetting(DataContext)) { Name = entry.Name };
                OverviewCustoms.Add(new OverviewCustomViewModel(info) { Column = entry.Column, Row = entry.Row, Script = entry.Script });
            }

            // The spanned cells are the same OverviewCell objects the deserialized layout holds.
            OverviewCells.AddRange(layout.Cells);
        }

        /// <summary>Stores the wall in the settings and sends them to the server; redraws the wall when asked.</summary>
        public void SaveData(bool makeGrid)
        {
            // Stored synchronously first, so the settings already hold the current wall when the
            // background save reads them.
            StoreLayout();
            var settingsHandler = GlobalProperty.CurrentContext.SettingsHandler;
            // Fire and forget: SaveData returns before the server save finishes, and a failure is
            // only logged.
            Task.Run(() =>
            {
                try
                {
                    settingsHandler?.SaveSettings();
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "OverviewViewModel.SaveData");
                }
            });
            // The redraw does not wait for the server save.
            if (makeGrid) GenerateGridAction?.Invoke();
        }

        /// <summary>Keeps the wall's items in the settings (sent to the server by SaveData or the main save).</summary>
        private void StoreLayout() => Settings.Layout = JsonConvert.SerializeObject(CreateLayout(false));

        /// <summary>Writes the wall (grid size and items) to Overview.json in the folder.</summary>
        public void ExportOverview(string folder)
        {
            // With no folder chosen, nothing is written and no message is shown.
            if (string.IsNullOrEmpty(folder)) return;
            try
            {
                // Export includes rows, columns and the switchboard flag, indented for reading.
                File.WriteAllText(Path.Combine(folder, ExportFileName), JsonConvert.SerializeObject(CreateLayout(true), Formatting.Indented));
            }
            catch (Exception e)
            {
                Logger.LogError(e, "ExportOverview");
                MessageHandler.ShowErrorMessage(StaticTranslations.Instance.Translate("Export"), e.Message);
            }
        }

        /// <summary>Replaces the wall with the one in the file (none chosen: nothing changes).</summary>
        public void ImportOverview(string fileName)
        {
            // With no file chosen, the wall and settings stay as they are.
            if (string.IsNullOrEmpty(fileName)) return;
            try
            {
                // A blank file becomes an empty layout, so importing it clears every item and
                // spanned cell.
                var layout = ReadLayout(File.ReadAllText(fileName));
                // A grid value missing from the file keeps the current setting; for example, a
                // file with Rows 4 and no Columns gives 4 rows and the existing column count.
                Settings.Rows = layout.Rows ?? Settings.Rows;
                Settings.Columns = layout.Columns ?? Settings.Columns;
                Settings.SwitchboardControls = layout.SwitchboardControls ?? Settings.SwitchboardControls;
                // The grid values are removed before storing, so Layout holds only items and
                // cells, the same shape StoreLayout writes.
                layout.Rows = layout.Columns = null;
                layout.SwitchboardControls = null;
                Settings.Layout = JsonConvert.SerializeObject(layout);
                // LoadData drops entries whose contact or queue is not loaded; SaveData then
                // stores the trimmed layout, sends it and redraws.
                LoadData();
                SaveData(true);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "ImportOverview");
                MessageHandler.ShowErrorMessage(StaticTranslations.Instance.Translate("Import"), e.Message);
            }
        }

        private static OverviewLayout ReadLayout(string json)
        {
            // A JSON null literal deserializes to null, hence the second fallback.
            return string.IsNullOrWhiteSpace(json) ? new OverviewLayout() : JsonConvert.DeserializeObject<OverviewLayout>(json) ?? new OverviewLayout();
        }

        private OverviewLayout CreateLayout(bool withGrid)
        {
            // With withGrid false the grid fields stay null, so the stored Layout does not
            // duplicate the Rows, Columns and SwitchboardControls settings.
            return new OverviewLayout
            {
                Rows = withGrid ? Settings.Rows : null,
                Columns = withGrid ? Settings.Columns : null,
                SwitchboardControls = withGrid ? Settings.SwitchboardControls : null,
                Contacts = OverviewContactViewModels.Select(c => new OverviewEntry
                {
                    ID = c.Contact.ID, Type = c.Contact.Type, Name = c.Contact.Name, Column = c.OverviewContact.Column, Row = c.OverviewContact.Row,
                    Script = c.Script, UseUserLayout = c.UseUserLayout
                }).ToList(),
                Queues = OverviewQueues.Select(q => new OverviewEntry
                {
                    ID = q.QueueElement.ID, Name = q.QueueElement.Name, Column = q.Column, Row = q.Row,
                    Script = q.Script, UseUserLayout = q.UseUserLayout, ShowAdvancedQueueView = q.ShowAdvancedQueueView
                }).ToList(),
                Customs = OverviewCustoms.Select(c => new OverviewEntry { Name = c.CustomOverviewInfo.Name, Column = c.Column, Row = c.Row, Script = c.Script }).ToList(),
                Cells = OverviewCells.ToList()
            };
        }

        #endregion

        #region Items

        /// <summary>
        /// All four checks compare references: ContainsContact and CheckItemExist compare the
        /// wrapped model objects, while ContainsQueue and ContainsCustom compare the wall items
        /// themselves.
        /// </summary>
        public bool ContainsContact(IContactNode contact) => OverviewContactViewModels.Any(c => c.Contact == contact);
        public bool ContainsQueue(OverviewQueue queue) => OverviewQueues.Contains(queue);
        public bool CheckItemExist(QueueElement queueElement) => OverviewQueues.Any(q => q.QueueElement == queueElement);
        public bool ContainsCustom(OverviewCustomViewModel custom) => OverviewCustoms.Contains(custom);

        /// <summary>
        /// No check is made here for the same contact or an occupied cell.
        /// </summary>
        public OverviewContactViewModel AddOverviewContact(IContactNode contact, int column, int row)
        {
            var viewModel = new OverviewContactViewModel(new OverviewContact(contact, column, row));
            OverviewContactViewModels.Add(viewModel);
            // Each item change stores the layout in the settings but neither sends it to the
            // server nor redraws; SaveData does both.
            StoreLayout();
            return viewModel;
        }

        public OverviewQueue AddOverviewQueue(QueueElement queueElement, int column, int row)
        {
            var queue = new OverviewQueue(queueElement) { Column = column, Row = row };
            OverviewQueues.Add(queue);
            StoreLayout();
            return queue;
        }

        public void AddOverviewCustom(OverviewCustomViewModel custom, int column, int row)
        {
            custom.Column = column;
            custom.Row = row;
            // Placing a custom cell already on the wall moves it rather than adding a second copy.
            if (!OverviewCustoms.Contains(custom)) OverviewCustoms.Add(custom);
            StoreLayout();
        }

        public void MoveContact(IContactNode contact, int column, int row)
        {
            var viewModel = OverviewContactViewModels.FirstOrDefault(c => c.Contact == contact);
            if (viewModel == null) return;
            viewModel.OverviewContact.Column = column;
            viewModel.OverviewContact.Row = row;
            StoreLayout();
        }

        public OverviewQueue MoveQueue(QueueElement queueElement, int column, int row)
        {
            // A queue element not on the wall gives null, which the overload returns unchanged.
            return MoveQueue(OverviewQueues.FirstOrDefault(q => q.QueueElement == queueElement), column, row);
        }

        public OverviewQueue MoveQueue(OverviewQueue queue, int column, int row)
        {
            if (queue == null) return null;
            queue.Column = column;
            queue.Row = row;
            StoreLayout();
            return queue;
        }

        public void MoveCustom(OverviewCustomViewModel custom, int column, int row)
        {
            if (custom == null) return;
            custom.Column = column;
            custom.Row = row;
            StoreLayout();
        }

        /// <summary>Takes off the wall the item shown by a cell's control (its DataContext).</summary>
        public void RemoveItem(object item)
        {
            // Dispatches on the runtime type; any other object is ignored and nothing is stored.
            var removed = item switch
            {
                OverviewContactViewModel contact => OverviewContactViewModels.Remove(contact),
                OverviewQueue queue => OverviewQueues.Remove(queue),
                OverviewCustomViewModel custom => OverviewCustoms.Remove(custom),
                _ => false
            };
            if (removed) StoreLayout();
        }

        /// <summary>Stores how many columns and rows the cell at (column, row) spans; 1 x 1 is a plain cell.</summary>
        public void ChangeCell(int column, int row, int columnSpan, int rowSpan)
        {
            // Any earlier span at this cell is removed first, so repeated calls replace it rather
            // than stack. For example, ChangeCell(2, 1, 1, 1) after a 2 x 2 span leaves no entry,
            // and the cell is plain again.
            OverviewCells.RemoveAll(c => c.Column == column && c.Row == row);
            // Only spans larger than 1 x 1 in some direction are kept.
            if (columnSpan > 1 || rowSpan > 1)
                OverviewCells.Add(new OverviewCell { Column = column, Row = row, ColumnSpan = columnSpan, RowSpan = rowSpan });
            StoreLayout();
        }

        private void OnAddOverviewCustom(OverviewAddOverviewCustomMessage message)
        {
            // Matches by reference to the same info object: re-saving a custom cell already on the
            // wall only refreshes its title and saves, and the cell keeps its place.
            var known = OverviewCustoms.FirstOrDefault(c => c.CustomOverviewInfo == message.CustomOverviewInfo);
            if (known != null)
            {
                known.RaiseTitle();
                // Gives the sender back the wall's existing view model instead of the one it
                // built.
                message.ViewModel = known;
                SaveData(true);
                return;
            }
            // A message without a view model gets a new one at column 0, row 0.
            var custom = message.ViewModel ?? new OverviewCustomViewModel(message.CustomOverviewInfo);
            message.ViewModel = custom;
            // Any other custom cell at the same column and row is replaced; contacts and queues
            // there are not touched.
            OverviewCustoms.RemoveAll(c => c.Column == custom.Column && c.Row == custom.Row);
            AddOverviewCustom(custom, custom.Column, custom.Row);
            // AddOverviewCustom has already stored the layout; SaveData stores it again, sends the
            // settings and redraws.
            SaveData(true);
        }

        #endregion
    }
}
