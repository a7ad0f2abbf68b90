/*
 * Backs a settings window in which almost every bound property reads and writes the company and
 * employee sections of Settings, the current settings object reached through GlobalProperty.
 * LoadData has to run before the window is used. It calls BeginEdit on CurrentCompany and
 * EmployeeSetting and then seeds the contact, phone and mobile selections, so the setter side
 * effects on those sections happen inside the edit. SaveAndClose ends both edits, uses SaveData to
 * write the selections back to the contact and the global state, and calls the close action that
 * the view supplied. Cancel calls Settings.CancelEdit and closes. Other parts reach the rest of
 * the program through MVVM Light Messenger messages, launch windows through Action properties set
 * by the view, and edit the registry for autostart entries and ClickOnce logging.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Communicator.Services.ClickFunction;
using Communicator.Services.DTO;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Helpers;
using CommonServiceLocator;
using Microsoft.Win32;
using Models;
using Models.Services.Headsets;
using Models.Settings;
using ViewModels.Globals;
using ViewModels.Handlers;
using ViewModels.Messages;
using Path = System.IO.Path;
using MessageBox = System.Windows.MessageBox;
using PhoneAction = Models.PhoneAction;
using EmployeeState = Models.EmployeeState;

namespace ViewModels
{
    /// <summary>
    /// Bound as the window's data context. Cached fields hold lists that are built once, and most
    /// other properties are computed again on every read from GlobalProperty.CurrentContext, so
    /// they follow whatever context is current at the time of the read.
    /// </summary>
    public class SettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Relative path under HKEY_CURRENT_USER. ClickOneLogging reads LogFilePath and
        /// LogVerbosityLevel there, HandleClickOnceLogging writes or deletes them, and
        /// OpenClickOnceLog reads LogFilePath.
        /// </summary>
        private const string REG_WINDOWS_DEPLOYMENT_CURRENT_VERSION = @"Software\Classes\Software\Microsoft\Windows\CurrentVersion\Deployment";

        /// <summary>
        /// Key combinations that OkHotkeyWindow warns about. The constructor fills this list on a
        /// worker thread, so it stays null until that task finishes. Matching uses IsHotkeysEqual,
        /// which compares Key and the three modifiers and ignores IsActive.
        /// </summary>
        private List<Hotkey> _invalidHotkeys;

        /// <summary>
        /// Injected through the constructor and exposed read-only as GlobalProperty. Every settings
        /// property reaches the current context through it.
        /// </summary>
        private IGlobalProperty _globalProperty;
        /// <summary>
        /// Backing field for SelectedContact. The setters of SelectedMobileItem and the Mobiles
        /// getter read it directly, so it must be set before a non-null mobile item is assigned.
        /// </summary>
        private EmployeeElement _selectedContact;
        private IPhoneItem _selectedPhoneItem;
        private IPhoneItem _selectedMobileItem;
        /// <summary>
        /// One list instance that HotkeyMembers clears and refills on every read, so anyone who
        /// holds a reference sees the refreshed members.
        /// </summary>
        private List<Hotkey> _hotkeysMembers;
        private Hotkey _selectedHotkey;
        /// <summary>
        /// The two calendar action lists are built on their first read and then cached, so
        /// DataContext.PhoneActions added later does not appear in them for the life of this view
        /// model.
        /// </summary>
        private List<PhoneAction> _calendarStateActions;
        private List<PhoneAction> _calendarStateEndActions;
        /// <summary>
        /// Fixed choices for the chat history length, created on first read of HistoryDays.
        /// </summary>
        private List<int> _historyDays;
        /// <summary>
        /// Each tuple holds two colour strings in #AARRGGBB form, with the translated name between
        /// them. The list is built once, so the names use the language active at first read.
        /// </summary>
        private List<Tuple<string, string, string>> _busyLightColors;

        /// <summary>
        /// Backing fields for the commands. Each command property creates its command on first read
        /// and caches it here, and the command's execute delegate passes the field back to
        /// RelayCommandHelper.
        /// </summary>
        private RelayCommand _saveAndCloseCommand;
        private RelayCommand _cancelCommand; 
        private RelayCommand _openRunProgramsWindowCommand;
        private RelayCommand _openHotkeyWindowCommand;
        public RelayCommand _openEditWatchWindowCommand;
        private RelayCommand _cancelHotkeyWindowCommand;
        private RelayCommand _okHotkeyWindowCommand;
        private RelayCommand _openFilePathCommand;
        private RelayCommand _defaultDownloadPathCommand;
        private RelayCommand _openStateTemplateCommand;
        private RelayCommand _restoreColorsCommand;
        private RelayCommand _restoreBusyLightColorsCommand;
        private RelayCommand _selectAllContactsCommand;
        private RelayCommand _deselectAllContactsCommand;
        private RelayCommand _selectAllQueuesCommand;
        private RelayCommand _deselectAllQueuesCommand;

        #region Outgoing

        /// <summary>
        /// Cache of click function instances keyed by enum value. ClickValueCollection fills it, so
        /// each function type is instantiated at most once per view model, however often the
        /// selection changes.
        /// </summary>
        private readonly Dictionary<ClickFunctionsEnum, CprClick> CreatedClickFunctions = new Dictionary<ClickFunctionsEnum, CprClick>();
        
        #endregion
        
        #region General
        
        /// <summary>
        /// Set by the SelectedPhoneItem setter when the extension differs from the last non-null
        /// one. SaveAndClose reads it to choose UpdateSpeedDails over UpdateElements, then clears
        /// it.
        /// </summary>
        private bool defaultExtensionChanged;
        /// <summary>
        /// Extension of the last non-null phone assigned to SelectedPhoneItem. It starts as null,
        /// so the first assignment records a value without flagging a change.
        /// </summary>
        private string _oldExtension;
        /// <summary>
        /// Re-entry guard for SaveAndClose, exposed through CurrentlySaving so the view can bind to
        /// it while a save runs.
        /// </summary>
        private bool _currentlySaving;

        #endregion

        /// <summary>
        /// Stores the global property holder, starts building the Windows hotkey table in the
        /// background and subscribes to OpenSettingsMessage. GlobalProperty and its CurrentContext
        /// must be non-null here, because the background task dereferences
        /// globalProperty.CurrentContext.DataContext for each entry.
        /// </summary>
        public SettingsViewModel(IGlobalProperty globalProperty)
        {
            _globalProperty = globalProperty;

            // The list is built inside Task.Run, so the constructor returns before _invalidHotkeys
            // is assigned. Code that reads the field, such as OkHotkeyWindow, depends on the task
            // having finished by then.
            Task.Run(() =>
            {
                // Every entry has IsActive false and stores Key as the name text of a WPF Key
                // value, because Hotkey.Key is a string. An entry only matches a hotkey whose Key
                // string is identical. The entry with string.Empty as its key matches only a
                // hotkey whose Key is an empty string, not one whose Key is null. Several
                // combinations, such as F4 with no modifier, Alt or Ctrl, appear once for each
                // modifier set.
                _invalidHotkeys = new List<Hotkey>
                {
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = true,
                        IsActive = false,
                        Key = Key.X.ToString(),
                        Shift = false,
                        Type = "Cut the selected item"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = true,
                        IsActive = false,
                        Key = Key.C.ToString(),
                        Shift = false,
                        Type = "Copy the selected item"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = true,
                        IsActive = false,
                        Key = Key.V.ToString(),
                        Shift = false,
                        Type = "Paste the selected item\u0001\u0002"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = true,
                        IsActive = false,
                        Key = Key.Z.ToString(),
                        Shift = false,
                        Type = "Undo an action"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = true,
                        Ctrl = false,
                        IsActive = false,
                        Key = Key.Tab.ToString(),
                        Shift = false,
                        Type = "Switch between open apps"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = true,
                        Ctrl = false,
                        IsActive = false,
                        Key = Key.F4.ToString(),
                        Shift = false,
                        Type = "Close the active item, or exit the active app"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = false,
                        IsActive = false,
                        Key = Key.F2.ToString(),
                        Shift = false,
                        Type = "Rename the selected item"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = false,
                        IsActive = false,
                        Key = Key.F3.ToString(),
                        Shift = false,
                        Type = "Search for a file or folder in File Explorer"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = false,
                        IsActive = false,
                        Key = Key.F4.ToString(),
                        Shift = false,
                        Type = "Display the address bar list in File Explorer"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = false,
                        IsActive = false,
                        Key = Key.F5.ToString(),
                        Shift = false,
                        Type = "Refresh the active window"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = false,
                        IsActive = false,
                        Key = Key.F6.ToString(),
                        Shift = false,
                        Type = "Cycle through screen elements in a window or on the desktop"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = false,
                        IsActive = false,
                        Key = Key.F10.ToString(),
                        Shift = false,
                        Type = "Activate the Menu bar in the active app"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = true,
                        Ctrl = false,
                        IsActive = false,
                        Key = Key.F8.ToString(),
                        Shift = false,
                        Type = "Show your password on the sign-in screen"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = true,
                        Ctrl = false,
                        IsActive = false,
                        Key = Key.Escape.ToString(),
                        Shift = false,
                        Type = "Cycle through items in the order in which they were opened"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = true,
                        Ctrl = false,
                        IsActive = false,
                        Key = Key.Return.ToString(),
                        Shift = false,
                        Type = "Display properties for the selected item"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = true,
                        Ctrl = false,
                        IsActive = false,
                        Key = Key.Space.ToString(),
                        Shift = false,
                        Type = "Open the shortcut menu for the active window"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = true,
                        Ctrl = false,
                        IsActive = false,
                        Key = Key.Left.ToString(),
                        Shift = false,
                        Type = "Go back"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = true,
                        Ctrl = false,
                        IsActive = false,
                        Key = Key.Right.ToString(),
                        Shift = false,
                        Type = "Go forward"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = true,
                        Ctrl = false,
                        IsActive = false,
                        Key = Key.Prior.ToString(),
                        Shift = false,
                        Type = "Move up one screen"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = true,
                        Ctrl = false,
                        IsActive = false,
                        Key = Key.Next.ToString(),
                        Shift = false,
                        Type = "Move down one screen"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = true,
                        IsActive = false,
                        Key = Key.F4.ToString(),
                        Shift = false,
                        Type = "Close the active document (in apps that are full-screen and let you have multiple documents open at the same time)"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = true,
                        IsActive = false,
                        Key = Key.A.ToString(),
                        Shift = false,
                        Type = "Select all items in a document or window"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = true,
                        IsActive = false,
                        Key = Key.D.ToString(),
                        Shift = false,
                        Type = "Delete the selected item and move it to the Recycle Bin"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = true,
                        IsActive = false,
                        Key = Key.Delete.ToString(),
                        Shift = false,
                        Type = "Delete the selected item and move it to the Recycle Bin"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = true,
                        IsActive = false,
                        Key = Key.R.ToString(),
                        Shift = false,
                        Type = "Refresh the active window"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = true,
                        IsActive = false,
                        Key = Key.F5.ToString(),
                        Shift = false,
                        Type = "Refresh the active window"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = true,
                        IsActive = false,
                        Key = Key.Y.ToString(),
                        Shift = false,
                        Type = "Redo an action"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = true,
                        IsActive = false,
                        Key = Key.Right.ToString(),
                        Shift = false,
                        Type = "Move the cursor to the beginning of the next word"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = true,
                        IsActive = false,
                        Key = Key.Left.ToString(),
                        Shift = false,
                        Type = "Move the cursor to the beginning of the previous word"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = true,
                        IsActive = false,
                        Key = Key.Down.ToString(),
                        Shift = false,
                        Type = "Move the cursor to the beginning of the next paragraph"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = true,
                        IsActive = false,
                        Key = Key.Up.ToString(),
                        Shift = false,
                        Type = "Move the cursor to the beginning of the previous paragraph"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = true,
                        Ctrl = true,
                        IsActive = false,
                        Key = Key.Tab.ToString(),
                        Shift = false,
                        Type = "Use the arrow keys to switch between all open apps"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = true,
                        Ctrl = true,
                        IsActive = false,
                        Key = Key.Left.ToString(),
                        Shift = true,
                        Type = "When a group or tile is in focus on the Start menu, move it in the direction specified"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = true,
                        Ctrl = true,
                        IsActive = false,
                        Key = Key.Right.ToString(),
                        Shift = true,
                        Type = "When a group or tile is in focus on the Start menu, move it in the direction specified"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = true,
                        Ctrl = true,
                        IsActive = false,
                        Key = Key.Up.ToString(),
                        Shift = true,
                        Type = "When a group or tile is in focus on the Start menu, move it in the direction specified"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = true,
                        Ctrl = true,
                        IsActive = false,
                        Key = Key.Down.ToString(),
                        Shift = true,
                        Type = "When a group or tile is in focus on the Start menu, move it in the direction specified"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = true,
                        IsActive = false,
                        Key = Key.Left.ToString(),
                        Shift = true,
                        Type = "Select a block of text"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = true,
                        IsActive = false,
                        Key = Key.Right.ToString(),
                        Shift = true,
                        Type = "Select a block of text"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = true,
                        IsActive = false,
                        Key = Key.Up.ToString(),
                        Shift = true,
                        Type = "Select a block of text"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = true,
                        IsActive = false,
                        Key = Key.Down.ToString(),
                        Shift = true,
                        Type = "Select a block of text"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = true,
                        IsActive = false,
                        Key = Key.Escape.ToString(),
                        Shift = true,
                        Type = "Open Task Manager"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = true,
                        IsActive = false,
                        Key = Key.Escape.ToString(),
                        Shift = false,
                        Type = "Open Start"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = true,
                        IsActive = false,
                        Key =string.Empty,
                        Shift = true,
                        Type = "Switch the keyboard layout when multiple keyboard layouts are available"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = true,
                        IsActive = false,
                        Key = Key.Space.ToString(),
                        Shift = false,
                        Type = "Turn the Chinese input method editor (IME) on or off"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = false,
                        IsActive = false,
                        Key = Key.F10.ToString(),
                        Shift = true,
                        Type = "Display the shortcut menu for the selected item"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = false,
                        IsActive = false,
                        Key = Key.Left.ToString(),
                        Shift = true,
                        Type = "Select more than one item in a window or on the desktop, or select text in a document"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = false,
                        IsActive = false,
                        Key = Key.Right.ToString(),
                        Shift = true,
                        Type = "Select more than one item in a window or on the desktop, or select text in a document"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = false,
                        IsActive = false,
                        Key = Key.Up.ToString(),
                        Shift = true,
                        Type = "Select more than one item in a window or on the desktop, or select text in a document"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = false,
                        IsActive = false,
                        Key = Key.Down.ToString(),
                        Shift = true,
                        Type = "Select more than one item in a window or on the desktop, or select text in a document"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = false,
                        IsActive = false,
                        Key = Key.Delete.ToString(),
                        Shift = true,
                        Type = "Delete the selected item without moving it to the Recycle Bin first"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = false,
                        IsActive = false,
                        Key = Key.Right.ToString(),
                        Shift = false,
                        Type = "Open the next menu to the right, or open a submenu"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = false,
                        IsActive = false,
                        Key = Key.Left.ToString(),
                        Shift = false,
                        Type = "Open the next menu to the left, or close a submenu"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = false,
                        Ctrl = false,
                        IsActive = false,
                        Key = Key.Escape.ToString(),
                        Shift = false,
                        Type = "Stop or leave the current task"
                    },
                    new Hotkey(globalProperty.CurrentContext.DataContext)
                    {
                        Alt = true,
                        Ctrl = true,
                        IsActive = false,
                        Key = Key.Delete.ToString(),
                        Shift = false,
                        Type = "Opens Windows secure attention screen"
                    }
                };
            });

            // Messages are delivered to this instance through the handler below, which lets other
            // code switch the open window to a given tab.
            Messenger.Default.Register<OpenSettingsMessage>(this, OnOpenSettingsMessagereceived);
        }

        /// <summary>
        /// Turns the requested tab enum into its description text, translates it and publishes it
        /// as SelectedTabName. The view therefore identifies the tab by its translated header text,
        /// not by the enum value.
        /// </summary>
        private void OnOpenSettingsMessagereceived(OpenSettingsMessage obj)
        {
            // GetDescription reads the enum's description. Translate then turns it into the
            // current language, so both steps must produce the same text that the tab headers use.
            SelectedTabName = StaticTranslations.Instance.Translate(GlobalProperty.GetDescription(obj.Tab));
            // SelectedTabName is a plain auto property with no notification of its own, so the
            // change is raised here.
            RaisePropertyChanged(() => SelectedTabName);
        }

        /// <summary>
        /// Written by the message handler above. A direct assignment by other code does not notify
        /// the view.
        /// </summary>
        public string SelectedTabName { get; set; }

        public IGlobalProperty GlobalProperty => _globalProperty;

        /// <summary>
        /// Contacts offered in the contact picker, computed on every read and sorted by Name.
        /// </summary>
        public IEnumerable<IContactNode> ContactElementCollection
        {
            get
            {
                IEnumerable<IContactNode> contacts;
                // Users with EmployeeEditAccess get every element whose runtime type is exactly
                // EmployeeElement, which leaves out subclasses. Everyone else gets only
                // EmployeeElement instances, subclasses included, whose DTO.ID equals the
                // signed-in employee's ID. That is normally a single element.
                if (GlobalProperty.HaveAccess(Functions.EmployeeEditAccess))
                    contacts = GlobalProperty.CurrentContext.DataContext.ContactElements.Where(c => c.GetType() == typeof(EmployeeElement));
                else
                    contacts = GlobalProperty.CurrentContext.DataContext.ContactElements.Where(c => c is EmployeeElement).Cast<EmployeeElement>().Where(c => c.DTO.ID == GlobalProperty.Employee.ID);

                // OrderBy keeps the query lazy, so the filter and sort run again each time the
                // view enumerates the result.
                return contacts.OrderBy(c => c.Name);
            }
        }

        /// <summary>
        /// Null when no contact is selected, otherwise that contact's own phones without DDI
        /// numbers and shared phones. The query is lazy and reads PhonesAllMine again on each
        /// enumeration.
        /// </summary>
        public IEnumerable<IPhoneItem> Phones => SelectedContact?.PhonesAllMine.Where(p => !p.IsDDINumber && !p.SharedPhone);

        /// <summary>
        /// Builds a new list on every read. It holds the contact's mobiles, then possibly an empty
        /// placeholder at the front, then company-wide shared mobiles not already in the list, then
        /// removed mobile items. It returns null when no contact is selected or when an exception
        /// is caught and logged. Because the list is new each time, the placeholder is a new object
        /// on every read.
        /// </summary>
        public List<IPhoneItem> Mobiles
        {
            get
            {
                try
                {
                    // The check uses the property, and the body then uses the backing field. Both
                    // refer to the same value here.
                    if (SelectedContact != null)
                    {
                        var mobiles = new List<IPhoneItem>();

                        if (_selectedContact.MobilePhones != null)
                        {
                            // Copies the contact's mobiles first so that they keep their original
                            // order at the head of the list, ahead of the shared ones.
                            _selectedContact.MobilePhones.ToList().ForEach(mobiles.Add);
                        }

                        //Check for and add emtpy mobile item
                        var phoneNumber = new PhoneNumber
                        {
                            Number = "",
                            PhoneType = PhoneType.Mobile
                        };
                        // The placeholder carries one empty mobile-type number, so it can sit in
                        // the mobile picker as the "no mobile" choice.
                        var pn = new List<PhoneNumber> { phoneNumber };

                        var phone = new PhoneItem
                        {
                            Name = "",
                            Number = "",
                            PhoneNumbers = pn,
                            AllowAll = false,
                            Extension = "",
                            IsSpeeddial = false,
                            IsExternalMobile = false
                        };
                        // Wrapped with the current DataContext so the placeholder behaves like the
                        // other IPhoneItem entries in the picker.
                        IPhoneItem tempMobile = new PhoneItem1(phone, GlobalProperty.CurrentContext.DataContext);
                        // The placeholder is inserted only when no existing mobile has both an
                        // empty Extension and an empty Email. For example, with one mobile whose
                        // Extension is "201", nothing matches, so the placeholder becomes index 0,
                        // and the SelectedContact setter picks it as the default
                        // SelectedMobileItem.
                        if (mobiles.FirstOrDefault(m => string.IsNullOrEmpty(m.Extension) && string.IsNullOrEmpty(m.Email)) == null)
                            mobiles.Insert(0, tempMobile);

                        //Add all shared mobiles for the entire company
                        GlobalProperty.CurrentContext.DataContext.SharedMobiles.Where(p => mobiles.Contains(p) == false).ToList().ForEach(mobiles.Add);

                        //When changing contact
                        if (_selectedContact.RemovedPhoneItems != null)
                            _selectedContact.RemovedPhoneItems.ForEach(m =>
                            {
                                // Items removed from the contact while the window is open are
                                // added back when they are mobiles, and the Contains check avoids
                                // duplicates. Shared mobiles are added the same way just before
                                // this step, so a mobile the user removed can still be chosen
                                // again.
                                PhoneItem1 phoneItem1 = m as PhoneItem1;

                                if (phoneItem1.IsMobile)
                                {
                                    if (!mobiles.Contains(phoneItem1))
                                    {
                                        mobiles.Add(phoneItem1);
                                    }
                                }
                            });

                        // Callers get a fresh list, so edits to it do not affect the contact or
                        // the next read.
                        return mobiles;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception while assembling the list is logged with this tag, and the
                    // getter falls through to return null.
                    Logger.LogError(ex, "Mobiles");
                }

                return null;
            }
        }

        /// <summary>
        /// Changing the contact resets the phone and mobile selections to that contact's first
        /// entries. LoadData and SaveData override or consume those defaults afterwards.
        /// </summary>
        public EmployeeElement SelectedContact
        {
            get => _selectedContact;
            set
            {
                // The equality guard means that assigning the same contact again raises nothing
                // and keeps the current phone and mobile choices.
                if (_selectedContact == value) return;

                _selectedContact = value;

                if (value != null)
                {
                    // The chosen contact's ID is written straight into the company settings, which
                    // are under edit from LoadData, so Cancel's CancelEdit on Settings covers this
                    // write.
                    Settings.CurrentCompany.EmployeeID = value.ID;
                }
                else
                    Settings.CurrentCompany.EmployeeID = null;

                // The dependent lists are raised before the selections are reset, so the pickers
                // already hold the new contact's items when the selected values change.
                RaisePropertyChanged(() => SelectedContact);
                RaisePropertyChanged(() => Phones);
                RaisePropertyChanged(() => Mobiles);

                // Phones is null only when the contact is null, so a cleared contact also clears
                // the phone selection and, through that setter, the stored extension and possibly
                // the IP.
                if (Phones != null)
                    SelectedPhoneItem = Phones.FirstOrDefault();
                else
                    SelectedPhoneItem = null;

                // Mobiles builds a new list on each read, so the item chosen here comes from the
                // list created by FirstOrDefault's own read, not from the one checked for null.
                if (Mobiles != null)
                    SelectedMobileItem = Mobiles.FirstOrDefault();
                else
                    SelectedMobileItem = null;
            }
        }

        /// <summary>
        /// Unlike the other selection setters, this one has no equality guard, so every assignment
        /// updates the stored extension, runs SetIp and raises SelectedPhoneIsMobile.
        /// </summary>
        public IPhoneItem SelectedPhoneItem
        {
            get => _selectedPhoneItem;
            set
            {
                if (value != null)
                {
                    // Example: LoadData assigns a phone with extension "100" while _oldExtension
                    // is null, so nothing is flagged. The user then picks "101", so the flag
                    // becomes true. Picking "100" again leaves it true until SaveAndClose clears
                    // it.
                    if (_oldExtension != value.Extension && _oldExtension != null)
                        defaultExtensionChanged = true;
                    // Only non-null phones update the remembered extension, so clearing the
                    // selection and choosing a phone again compares against the phone chosen
                    // before the clearing.
                    _oldExtension = value.Extension;
                }
                _selectedPhoneItem = value;
                RaisePropertyChanged(()=> SelectedPhoneItem);

                if (_selectedPhoneItem != null)
                {
                    // ExtensionInt is stored as the company's extension, and a null selection
                    // stores null.
                    Settings.CurrentCompany.Extension = _selectedPhoneItem.ExtensionInt;
                    // Both branches call SetIp. It copies the phone's IP, or null, only when
                    // LockIP is exactly false.
                    SetIp(value);
                }
                else
                {
                    Settings.CurrentCompany.Extension = null;
                    SetIp(value);
                }

                // Raising this makes the view read SelectedPhoneIsMobile again, and that getter
                // also brings KnockOnIsActive into line with the new phone.
                RaisePropertyChanged(() => SelectedPhoneIsMobile);
            }
        }

        /// <summary>
        /// Reading this property has a side effect. It sets the company's KnockOnIsActive to the
        /// remembered value when the selected phone is a mobile and to false otherwise, then raises
        /// KnockOnIsActive. It returns false when no phone is selected.
        /// </summary>
        public bool SelectedPhoneIsMobile
        {
            get
            {
                if (GlobalProperty.CurrentContext?.CurrentSettings?.CurrentCompany != null && SelectedPhoneItem != null)
                {
                    var company = GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany;
                    // The remembered value is left untouched, so switching from a mobile to a desk
                    // phone and back restores the knock-on choice the user had saved in
                    // KnockOnIsActiveMemorizedValue.
                    company.KnockOnIsActive = SelectedPhoneItem.IsMobile ? company.KnockOnIsActiveMemorizedValue : false;
                    RaisePropertyChanged(() => KnockOnIsActive);
                }

                return SelectedPhoneItem != null ? SelectedPhoneItem.IsMobile : false;
            }
        }

        /// <summary>
        /// Reads false when any link from CurrentContext to CurrentCompany is null. The setter then
        /// does nothing and raises no change.
        /// </summary>
        public bool KnockOnIsActive
        {
            get =>GlobalProperty.CurrentContext?.CurrentSettings?.CurrentCompany?.KnockOnIsActive == true;
            set
            {
                if (GlobalProperty.CurrentContext?.CurrentSettings?.CurrentCompany != null) GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.KnockOnIsActive = value;
            }
        }
        /// <summary>
        /// Value that SelectedPhoneIsMobile copies into KnockOnIsActive whenever a mobile phone is
        /// selected. It has the same null rules as KnockOnIsActive.
        /// </summary>
        public bool KnockOnIsActiveMemorizedValue
        {
            get => GlobalProperty.CurrentContext?.CurrentSettings?.CurrentCompany?.KnockOnIsActiveMemorizedValue == true;
            set
            {
                if (GlobalProperty.CurrentContext?.CurrentSettings?.CurrentCompany != null) GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.KnockOnIsActiveMemorizedValue = value;
            }
        }

        /// <summary>
        /// Mobile used for SMS. A non-null assignment needs _selectedContact to be non-null,
        /// because the setter writes IsSMSSendable on it.
        /// </summary>
        public IPhoneItem SelectedMobileItem
        {
            get => _selectedMobileItem;
            set
            {
                if (_selectedMobileItem != value)
                {
                    _selectedMobileItem = value;
                    RaisePropertyChanged(() => SelectedMobileItem);

                    if (_selectedMobileItem != null)
                    {
                        // A mobile with ExtensionInt 0 marks the contact as unable to send SMS.
                        // SaveAndClose later uses that flag together with MobileForSMS to decide
                        // whether to drop a mobile from the global contact.
                        if (_selectedMobileItem.ExtensionInt == 0)
                        {
                            _selectedContact.IsSMSSendable = false;                            
                        }
                        else
                        {
                            _selectedContact.IsSMSSendable = true;
                        }
                        // The SMS extension is stored in the company settings as an integer, and a
                        // null selection stores null.
                        Settings.CurrentCompany.SMSExtension = _selectedMobileItem.ExtensionInt;
                    
                    }
                    else
                        Settings.CurrentCompany.SMSExtension = null;
                }
            }
        }

        /// <summary>
        /// Phones from the whole DataContext, excluding DDI numbers, custom phones, speed dials
        /// and, when a contact is selected, that contact's own phones. The result is sorted by
        /// Name. SelectAllContacts and DeselectAllContacts act on exactly this set.
        /// </summary>
        public IEnumerable<IPhoneItem> AllPhones
        {
            get
            {
                IEnumerable<IPhoneItem> phoneitems =
                     GlobalProperty.CurrentContext.DataContext.PhoneItems.Where(p => p.IsDDINumber == false && p.IsCustomPhone == false && p.IsSpeedDial == false);
                if (SelectedContact != null)
                {
                    // PhonesAllMine is read again for each candidate phone, since this filter is
                    // lazy and runs inside the outer query.
                    phoneitems = phoneitems.Where(p => !(SelectedContact.PhonesAllMine.Contains(p)));
                }

                return (from p in phoneitems orderby p.Name ascending select p);
            }
        }

        public IEnumerable<QueueElement> AllQueues
        {
            get
            {
                // Queues whose IsNoShow is true are left out, so they can neither be picked as
                // ActiveQueue nor be changed by the select-all commands.
                return from p in GlobalProperty.CurrentContext.DataContext.QueueElements.Where(q => q.IsNoShow == false) orderby p.Name ascending select p;
            }
        }

        /// <summary>
        /// Reads false when LockIP is null. Locking with a blank IP switches ConnectionToPhone off,
        /// unlocking switches it on, and locking while an IP is present leaves the connection flag
        /// as it was.
        /// </summary>
        public bool LockIp { 
            get { return Settings.CurrentCompany.LockIP.GetValueOrDefault(); }
            set {
                Settings.CurrentCompany.LockIP = value;

                // IsNullOrWhiteSpace treats an IP made only of spaces the same as a missing one.
                if(value && string.IsNullOrWhiteSpace(Settings.CurrentCompany.IP))
                {
                    GlobalProperty.ConnectionToPhone = false;
                }
                else if(value == false)
                {
                    GlobalProperty.ConnectionToPhone = true;
                }
            }
        }

        #region General Tab

        #region HotKeys

        /// <summary>
        /// Key names offered in the hotkey editor, taken from Helpers.Helper.
        /// </summary>
        public IEnumerable<string> HotKeys => Helpers.Helper.Hotkeys;

        /// <summary>
        /// Finds the employee's hotkey whose Type is "Answer". If none exists, it creates one and
        /// adds it to EmployeeSetting, so the first read changes the stored hotkey list.
        /// </summary>
        public Hotkey AnswerHotkey
        {
            get
            {
                // Null entries and entries with a null Type are skipped, and the Type comparison
                // is ordinal and case-sensitive.
                var hk = Settings.EmployeeSetting.Hotkeys
                    .Where(h => h != null && h.Type != null && h.Type.Equals("Answer")).FirstOrDefault();

                if (hk == null)
                {
                    hk = CreateHotkey("Answer");
                    Settings.EmployeeSetting.AddHotkey(hk);
                }

                return hk;
            }
            set
            {
                // The setter never replaces the stored object. It copies Key, the modifiers and
                // IsActive onto the existing hotkey, so references held elsewhere, such as
                // HotkeyMembers, stay valid.
                if (value != AnswerHotkey)
                {
                    CopyHotkey(value, AnswerHotkey);
                }
            }
        }

        /// <summary>
        /// Same find-or-create pattern as AnswerHotkey for Type "Hangup", with no setter, so edits
        /// go through the object itself.
        /// </summary>
        public Hotkey HangupHotkey
        {
            get
            {
                var hk = Settings.EmployeeSetting.Hotkeys
                    .Where(h => h != null && h.Type != null && h.Type.Equals("Hangup")).FirstOrDefault();

                if (hk == null)
                {
                    hk = CreateHotkey("Hangup");
                    Settings.EmployeeSetting.AddHotkey(hk);
                }

                return hk;
            }
        }

        /// <summary>
        /// Find-or-create for Type "Call". SaveData passes this hotkey, along with Answer and
        /// Hangup, to HotkeyData.
        /// </summary>
        public Hotkey CallHotkey
        {
            get
            {
                var hk = Settings.EmployeeSetting.Hotkeys
                    .Where(h => h != null && h.Type != null && h.Type.Equals("Call")).FirstOrDefault();

                if (hk == null)
                {
                    hk = CreateHotkey("Call");
                    Settings.EmployeeSetting.AddHotkey(hk);
                }

                return hk;
            }
        }

        /// <summary>
        /// Find-or-create for Type "Retransfer". The hotkey is created only for users with
        /// RetransferCaller access, so without that access this returns null when none is stored
        /// yet.
        /// </summary>
        public Hotkey RetransferHandledCall
        {
            get
            {
                var hk = Settings.EmployeeSetting.Hotkeys
                    .Where(h => h != null && h.Type != null && h.Type.Equals("Retransfer")).FirstOrDefault();

                if (hk == null && GlobalProperty.HaveAccess(Functions.RetransferCaller))
                {
                    hk = CreateHotkey("Retransfer");
                    Settings.EmployeeSetting.AddHotkey(hk);
                }

                return hk;
            }
        }

        /// <summary>
        /// Find-or-create for Type "AttendedTransfer". Its setter copies the fields onto the stored
        /// instance, like AnswerHotkey's setter.
        /// </summary>
        public Hotkey AttendedTransferHotKey
        {
            get
            {
                var hk = Settings.EmployeeSetting.Hotkeys
                   .Where(h => h != null && h.Type != null && h.Type.Equals("AttendedTransfer")).FirstOrDefault();

                if (hk == null)
                {
                    hk = CreateHotkey("AttendedTransfer");
                    Settings.EmployeeSetting.AddHotkey(hk);
                }

                return hk;
            }
            set
            {
                if (value != AttendedTransferHotKey)
                {
                    CopyHotkey(value, AttendedTransferHotKey);
                }
            }
        }

        /// <summary>
        /// Copies Key, Alt, Ctrl, Shift and IsActive but not Type, so the target keeps its
        /// identity. A null on either side makes the call do nothing.
        /// </summary>
        private static void CopyHotkey(Hotkey from, Hotkey to)
        {
            if (from == null || to == null) return;
            to.Key = from.Key; to.Alt = from.Alt; to.Ctrl = from.Ctrl; to.Shift = from.Shift; to.IsActive = from.IsActive;
        }

        /// <summary>
        /// Builds a hotkey bound to the current DataContext with only Type set. Every other field
        /// keeps whatever the Hotkey constructor gives it.
        /// </summary>
        public Hotkey CreateHotkey(string type)
        {
            IDataContext dataContex = GlobalProperty.CurrentContext.DataContext;
            return new Hotkey(dataContex)
            {
                Type = type
            };
        }

        /// <summary>
        /// The getter reads UseHotkeys.Value, so the stored nullable must have a value, or reading
        /// it throws InvalidOperationException.
        /// </summary>
        public bool UseHotkeys
        {
            get => Settings.EmployeeSetting.UseHotkeys.Value;
            set
            {
                // Assigning the current value returns early, so no hotkey update or notification
                // runs.
                if (Settings.EmployeeSetting.UseHotkeys.Value == value)
                {
                    return;
                }

                Settings.EmployeeSetting.UseHotkeys = value;
                UpdateHotkeys();
                RaisePropertyChanged(() => UseHotkeys);
            }
        }

        /// <summary>
        /// Each read clears the same list and refills it with Answer, Hangup, Call and
        /// AttendedTransfer, plus Retransfer when the user has RetransferCaller access. Reading it
        /// can therefore create missing hotkeys through those getters. A list passed to the setter
        /// becomes the backing list and is cleared and refilled on the next read.
        /// </summary>
        public List<Hotkey> HotkeyMembers
        {
            get
            {
                if (_hotkeysMembers == null)
                {
                    _hotkeysMembers = new List<Hotkey>();
                }
                else
                {
                    _hotkeysMembers.Clear();
                }

                // The order here defines the index order that UpdateHotkeys walks and the entry
                // that SelectedHotkey defaults to, which is the answer hotkey.
                _hotkeysMembers.Add(AnswerHotkey);
                _hotkeysMembers.Add(HangupHotkey);
                _hotkeysMembers.Add(CallHotkey);
                _hotkeysMembers.Add(AttendedTransferHotKey);
                if (GlobalProperty.HaveAccess(Functions.RetransferCaller))
                    _hotkeysMembers.Add(RetransferHandledCall);

                return _hotkeysMembers;
            }
            set
            {
                if (_hotkeysMembers == value)
                {
                    return;
                }

                _hotkeysMembers = value;

                RaisePropertyChanged(()=> HotkeyMembers);
            }
        }

        /// <summary>
        /// On the first read with no selection this defaults to the first member, the answer
        /// hotkey. The setter stores the value without raising a change, so the view is not told
        /// about programmatic changes.
        /// </summary>
        public Hotkey SelectedHotkey
        {
            get
            {
                if (_selectedHotkey == null && HotkeyMembers.Count > 0)
                {
                    _selectedHotkey = HotkeyMembers.FirstOrDefault();
                }

                return _selectedHotkey;
            }
            set
            {
                if (_selectedHotkey == value)
                {
                    return;
                }

                _selectedHotkey = value;
            }
        }

        #endregion

        /// <summary>
        /// Turning the option on sends MainWriteRegistryMessage so that a recipient can register
        /// the tel link handling. Turning it off only stores false.
        /// </summary>
        public bool UseTelLink { 
            get { return Settings.EmployeeSetting.UseTelLink.GetValueOrDefault(); }
            set
            {
                Settings.EmployeeSetting.UseTelLink = value;

                if(value)
                {
                    Messenger.Default.Send(new MainWriteRegistryMessage());
                }
            }
        }

        /// <summary>
        /// Turning the option on sends the start message for the URL call service and then the host
        /// start message, in that order. Turning it off only stores the value.
        /// </summary>
        public bool UrlCallSerive
        {
            get { return Settings.EmployeeSetting.UrlCallService.GetValueOrDefault(); }
            set
            {
                Settings.EmployeeSetting.UrlCallService = value;
                if (value)
                {
                    Messenger.Default.Send(new MainStartUrlCallServiceMessage());
                    Messenger.Default.Send(new MainStartHostAsyncMessage());
                }
            }
        }

        /// <summary>
        /// These simple options pass straight through to EmployeeSetting, and a stored null reads
        /// as false.
        /// </summary>
        public bool NotUseAsterisk
        {
            get { return Settings.EmployeeSetting.NotUseAsterisk.GetValueOrDefault(); }
            set
            {
                Settings.EmployeeSetting.NotUseAsterisk = value;
            }
        }

        public bool AutoAnswer
        {
            get { return Settings.EmployeeSetting.AutoAnswer.GetValueOrDefault(); }
            set
            {
                Settings.EmployeeSetting.AutoAnswer = value;
            }
        }

        public bool ShowMobileExtensionInQueues
        {
            get { return Settings.EmployeeSetting.ShowMobileExtensionInQueues.GetValueOrDefault(); }
            set
            {
                Settings.EmployeeSetting.ShowMobileExtensionInQueues = value;
            }
        }

        /// <summary>
        /// Only turning the option on asks GlobalProperty to re-evaluate the connection method.
        /// Turning it off stores false and leaves the current connection as it is.
        /// </summary>
        public bool AlternativePhoneControl
        {
            get { return Settings.EmployeeSetting.AlternativePhoneControl.GetValueOrDefault(); }
            set
            {
                Settings.EmployeeSetting.AlternativePhoneControl = value;

                if (value)
                {
                    GlobalProperty.UpdateConnectionMethod();
                }
            }
        }

        public bool HandleAllTransfersOnBackend
        {
            get { return Settings.EmployeeSetting.HandleAllTransfersOnBackend.GetValueOrDefault(); }
            set
            {
                Settings.EmployeeSetting.HandleAllTransfersOnBackend = value;
            }
        }

        public bool ShowStatusOldPriorty
        {
            get { return Settings.EmployeeSetting.ShowStatusOldPriorty.GetValueOrDefault(); }
            set
            {
                Settings.EmployeeSetting.ShowStatusOldPriorty = value;
            }
        }

        /// <summary>
        /// The click function section is collapsed, not just hidden, when the user lacks
        /// ManageClickFunction access, so it takes no layout space.
        /// </summary>
        public Visibility ClickFunctionVisible
        {
            get
            {
                if (GlobalProperty.HaveAccess(Functions.ManageClickFunction))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
        

        #endregion

        #region Outgoing Tab

        /// <summary>
        /// Switchboard activation stored on the company. A null reads as false.
        /// </summary>
        public bool ActivateSwitchboard
        {
            get { return Settings.CurrentCompany.Switchboard.IsActive.GetValueOrDefault(); }
            set
            {
                Settings.CurrentCompany.Switchboard.IsActive = value;
            }
        }

        /// <summary>
        /// Matches the stored queue name against AllQueues ignoring case. It returns null when
        /// nothing matches, including when the stored queue is a no-show queue. The setter stores
        /// only the name and requires a non-null value.
        /// </summary>
        public QueueElement ActiveQueue
        {
            get { return AllQueues.FirstOrDefault(x => x.Name.Equals(Settings.CurrentCompany.Switchboard.ActiveQueue, StringComparison.InvariantCultureIgnoreCase)); }
            set
            {
                Settings.CurrentCompany.Switchboard.ActiveQueue = value.Name;
            }
        }

        /// <summary>
        /// Both counts are recomputed from RunPrograms on every read. RaiseProperties tells the
        /// view to read them again after the run-programs window changes the list.
        /// </summary>
        public int AutoRunProgramsCount
        {
            get { return GlobalProperty.CurrentContext.DataContext.RunPrograms.Where(x => x.IsAutomatic == true).Count(); }
        }

        public int RunProgramsCount
        {
            get { return GlobalProperty.CurrentContext.DataContext.RunPrograms.Where(x => x.IsAutomatic == false).Count(); }
        }

        #endregion

        #region Softphone Tab

        /// <summary>
        /// Evaluated on every access, so it always refers to the settings object that is current at
        /// that moment. LoadData's BeginEdit and Cancel's CancelEdit apply to that object.
        /// </summary>
        public Models.Settings.CommunicatorSetting Settings => GlobalProperty.CurrentContext.CurrentSettings;

        /// <summary>
        /// Assigned by LoadData to the current company settings and otherwise unmanaged here.
        /// </summary>
        public Models.Settings.CompanySetting CompanySettings { get; set; }
        /// <summary>
        /// Raises a change only when the value actually flips.
        /// </summary>
        public bool CurrentlySaving
        {
            get => _currentlySaving;
            set
            {
                if (_currentlySaving == value)
                {
                    return;
                }

                _currentlySaving = value;
                RaisePropertyChanged(()=> CurrentlySaving);
            }
        }

        /// <summary>
        /// Stores the choice, raises the change, then activates or deactivates the light handler
        /// according to the stored value read back, so a null stored value is treated as off.
        /// </summary>
        public bool UseBusyLight
        {
            get => GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.UseBusyLight.GetValueOrDefault();
            set
            {
                GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.UseBusyLight = value;
                RaisePropertyChanged(() => UseBusyLight);
                if(GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.UseBusyLight.GetValueOrDefault())
                    GlobalProperty.CurrentContext.ActivateLightHandler();
                else
                    GlobalProperty.CurrentContext.DeactivateLightHandler();
            }
        }

        #endregion

        #region Calendar Tab

        /// <summary>
        /// Employee states except the one named exactly "Not registered". A new list is built on
        /// every read.
        /// </summary>
        public List<EmployeeState> AllStates => GlobalProperty.CurrentContext.DataContext.EmployeeStates.Where(s => s.Name != "Not registered").ToList();
        public List<PhoneAction> CalendarStateActions
        {
            get
            {
                if (_calendarStateActions == null)
                {
                    // The match is on the exact DTO names "DND on" and "Pause on", and the
                    // DataContext order is kept.
                    _calendarStateActions = GlobalProperty.CurrentContext.DataContext.PhoneActions.Where(p => p.DTO.Name == "DND on" || p.DTO.Name == "Pause on").ToList();

                    // A "None" entry with ID 0 is put first so that the picker can show that no
                    // action is chosen. It is created once with the list.
                    _calendarStateActions.Insert(0, new PhoneAction(new Communicator.Services.DTO.PhoneAction { ID = 0, Name = "None" }, GlobalProperty.CurrentContext.DataContext));
                }

                return _calendarStateActions;
            }
        }
        public List<PhoneAction> CalendarStateEndActions
        {
            get
            {
                if (_calendarStateEndActions == null)
                {
                    // Four actions picked by exact name and sorted by DTO.Name with the default
                    // culture comparer, giving "DND off", "DND on", "Pause off", "Pause on". The
                    // "None" entry is then put in front of them.
                    _calendarStateEndActions = GlobalProperty.CurrentContext.DataContext.PhoneActions
                        .Where(p => p.DTO.Name == "DND on" || p.DTO.Name == "DND off" || p.DTO.Name == "Pause on" || p.DTO.Name == "Pause off")
                        .OrderBy(m => m.DTO.Name)
                        .ToList();

                    _calendarStateEndActions.Insert(0, new PhoneAction(new Communicator.Services.DTO.PhoneAction { ID = 0, Name = "None"  }, GlobalProperty.CurrentContext.DataContext));
                }

                return _calendarStateEndActions;
            }
        }
        /// <summary>
        /// All values of EnumTextFromCalendarType in declaration order, as a new list on every
        /// read.
        /// </summary>
        public IList<EnumTextFromCalendarType> TextFromCalendarTypes => ((EnumTextFromCalendarType[])Enum.GetValues(typeof(EnumTextFromCalendarType))).ToList();
        /// <summary>
        /// One entry per phone in Phones, holding display text and extension, with the flag false.
        /// When any exist, an "All" entry with the flag true goes first. Its value joins every
        /// extension with commas: phones "100" and "101" give "100,101". With no contact the list
        /// is empty.
        /// </summary>
        public List<CalendarStatePhoneViewModel> CalendarStatePhones
        {
            get
            {
                List<CalendarStatePhoneViewModel> list = new List<CalendarStatePhoneViewModel>();

                if (Phones == null) return list;

                foreach (var phone in Phones)
                {
                    list.Add(new CalendarStatePhoneViewModel(phone.DisplayText, phone.Extension, false));
                }

                // With no phones, no "All" entry is added, so an empty list stays empty rather
                // than holding an entry with an empty value.
                if (list.Any())
                {
                    list.Insert(0, new CalendarStatePhoneViewModel(StaticTranslations.Instance.Translate("All"), GetExtensionsString(list), true));
                }

                return list;
            }
        }

        /// <summary>
        /// Joins each Value followed by a comma, then strips the single trailing comma. An empty
        /// input returns an empty string. Empty values still add their comma, so "100", "" and
        /// "101" give "100,,101".
        /// </summary>
        private string GetExtensionsString(List<CalendarStatePhoneViewModel> viewModels)
        {
            StringBuilder stringBuilder = new StringBuilder();

            foreach (var viewModel in viewModels)
            {
                stringBuilder.Append(viewModel.Value).Append(",");
            }

            var returnValue = stringBuilder.ToString();
            if (returnValue.EndsWith(","))
            {
                returnValue = returnValue.Substring(0, returnValue.Length - 1);
            }

            return returnValue;
        }
        #endregion


        #region Widgets Tab
        public bool OverviewAccess => GlobalProperty.HaveAccess(Functions.AgentOverview);
        /// <summary>
        /// When the click function is active and set to maximize, only IncomingCall is offered.
        /// Otherwise every PhoneEvents value is listed in declaration order.
        /// </summary>
        public List<PhoneEvents> ShowWindowPhoneEventCollection
        {
            get
            {
                if (ClickFunctionSettings.IsActive == true && ClickFunctionSettings.Maximize == true)
                {
                    return new List<PhoneEvents>() { PhoneEvents.IncomingCall };
                }
                return ((PhoneEvents[])Enum.GetValues(typeof(PhoneEvents))).ToList();
            }
        }
        /// <summary>
        /// Stored as an int on EmployeeSetting. The getter reads .Value, so the stored nullable
        /// must have a value, and the setter stores the enum's numeric value.
        /// </summary>
        public PhoneEvents SelectedShowWindowPhoneEvent
        {
            get => (PhoneEvents)Settings.EmployeeSetting.ShowWindowOnPhoneEvent.Value;
            set => Settings.EmployeeSetting.ShowWindowOnPhoneEvent = (int)value;
        }
        #endregion
        #region CLICK

        /// <summary>
        /// Click functions sorted by their name text, not by numeric value.
        /// </summary>
        public IEnumerable<ClickFunctionsEnum> ClickFunctions => ((ClickFunctionsEnum[])Enum.GetValues(typeof(ClickFunctionsEnum))).OrderBy(x => x.ToString());

        /// <summary>
        /// Turning the option on raises SelectedClickFunction, whose getter turns a Function of 0
        /// into Maximize, raises ClickValueCollection, and switches off ShowWindowOnCallEvent if it
        /// was on. Turning it off only stores false.
        /// </summary>
        public bool IsActiveClickFunktion
        {
            get { return ClickFunctionSettings.IsActive == true; }
            set
            {
                ClickFunctionSettings.IsActive = value;
                if (value)
                {
                    RaisePropertyChanged(() => SelectedClickFunction);
                    RaisePropertyChanged(() => ClickValueCollection);
                    if (Settings.EmployeeSetting.ShowWindowOnCallEvent == true)
                    {
                        Settings.EmployeeSetting.ShowWindowOnCallEvent = false;
                    }
                }
            }
        }

        /// <summary>
        /// The getter changes the stored value. While the click function is active and Function is
        /// 0, it stores Maximize before returning. A null Function reads as 0.
        /// </summary>
        public ClickFunctionsEnum SelectedClickFunction
        {
            get
            {
                if (ClickFunctionSettings.IsActive == true && ClickFunctionSettings.Function == 0)
                {
                    ClickFunctionSettings.Function = (int)ClickFunctionsEnum.Maximize;
                }
                // The int is turned into text and parsed back. Enum.TryParse accepts numeric
                // strings, including values that no member defines, so this acts like a cast of
                // the stored number.
                Enum.TryParse(ClickFunctionSettings.Function.GetValueOrDefault().ToString(), out ClickFunctionsEnum clickFunction);
                return clickFunction;
            }
            set
            {
                ClickFunctionSettings.Function = (int)value;
                // Changing the function also raises ClickValueCollection, because the value
                // options depend on which function is selected.
                RaisePropertyChanged(()=>SelectedClickFunction);
                RaisePropertyChanged(()=>ClickValueCollection);
            }
        }

        /// <summary>
        /// Options for the selected function. The cached instance is used when present. Otherwise
        /// ClickFunctionViewModel, taken from the service locator, maps the enum to a type, and a
        /// null type yields an empty sequence.
        /// </summary>
        public IEnumerable<ClickValueEnum> ClickValueCollection
        {
            get
            {
                if (CreatedClickFunctions.TryGetValue(SelectedClickFunction, out CprClick click)) return click.ClickValueOptions;
                Type type = ServiceLocator.Current.GetInstance<ClickFunctionViewModel>().GetTypeFromEnum(SelectedClickFunction);
                if (type == null) return Enumerable.Empty<ClickValueEnum>();
                // The type is instantiated with one constructor argument, false, so it must have a
                // constructor that takes a single bool. The instance is then cached for later
                // reads.
                click = Activator.CreateInstance(type, false) as CprClick;
                CreatedClickFunctions.Add(SelectedClickFunction, click);
                return click.ClickValueOptions;
            }
        }

        /// <summary>
        /// The version collections below list the members of their enums in declaration order, and
        /// only this one is copied into a List.
        /// </summary>
        public IEnumerable<CallValueEnum> CallValueCollection
        {
            get
            {
                return ((CallValueEnum[])Enum.GetValues(typeof(CallValueEnum))).ToList();
            }
        }
        public IEnumerable<DentaVisionVersionEnum> DentaVisionVersionCollection
        {
            get
            {
                return (DentaVisionVersionEnum[])Enum.GetValues(typeof(DentaVisionVersionEnum));
            }
        }
        public IEnumerable<ComplimentaVersionEnum> ComplimentaVersionCollection
        {
            get
            {
                return (ComplimentaVersionEnum[])Enum.GetValues(typeof(ComplimentaVersionEnum));
            }
        }
        
        public IEnumerable<DeepdeskVersionEnum> DeepdeskVersionCollection
        {
            get
            {
                return (DeepdeskVersionEnum[])Enum.GetValues(typeof(DeepdeskVersionEnum));
            }
        }
        
        public IEnumerable<XMOVersionEnum> XMOVersionCollection
        {
            get
            {
                return (XMOVersionEnum[])Enum.GetValues(typeof(XMOVersionEnum));
            }
        }

        /// <summary>
        /// Same numeric round trip as SelectedClickFunction. A null ClickValueType reads as the
        /// enum's zero value.
        /// </summary>
        public ClickValueEnum SelectedClickValueType
        {
            get
            {
                Enum.TryParse(ClickFunctionSettings.ClickValueType.GetValueOrDefault().ToString(), out ClickValueEnum clickValue);
                return clickValue;
            }
            set
            {
                ClickFunctionSettings.ClickValueType = (int)value;
                RaisePropertyChanged(()=> SelectedClickValueType);
            }
        }

        /// <summary>
        /// CallValueType round-trips the same way, and null reads as the zero value.
        /// </summary>
        public CallValueEnum SelectedCallValueType
        {
            get
            {
                Enum.TryParse(ClickFunctionSettings.CallValueType.GetValueOrDefault().ToString(), out CallValueEnum callValue);
                return callValue;
            }
            set
            {
                ClickFunctionSettings.CallValueType = (int)value;
                RaisePropertyChanged(() => SelectedCallValueType);
            }
        }

        /// <summary>
        /// When no extension is stored, this displays the first phone's ExtensionInt as text
        /// without saving it. Example: stored "" and a first phone with ExtensionInt 100 shows
        /// "100", while ClickFunctionSettings.Extension stays "" until the user sets a value.
        /// </summary>
        public string SelectedClickExtension
        {
            get
            { 
                var ext = ClickFunctionSettings.Extension;

                if (string.IsNullOrEmpty(ext))
                {
                    if (Phones != null)
                    {

                        IPhoneItem phone = Phones.FirstOrDefault();

                        if (phone != null)
                        {
                            ext = phone.ExtensionInt.ToString();
                        }
                    }
                }

                return ext; 
            }
            set
            {
                // Writes and raises only when the text actually differs from the stored extension.
                if (ClickFunctionSettings.Extension != value)
                {
                    ClickFunctionSettings.Extension = value;
                    RaisePropertyChanged(()=>SelectedClickExtension);
                }
            }
        }

        /// <summary>
        /// Read again on every access from CurrentCompany, so each click property above works on
        /// the current company's click function object.
        /// </summary>
        public ClickFunction ClickFunctionSettings => Settings.CurrentCompany.ClickFunction;

        #endregion

        #region Chat

        /// <summary>
        /// The getter returns an empty string when any link to ChatSettings is null. The setter
        /// requires a non-empty, non-null string, because Last() throws on an empty string.
        /// </summary>
        public string DownloadPath
        {
            get
            {                
                if(_chatSettingsAreGood)
                    return GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.ChatSettings.DownloadPath;
                else return "";
            }
            set
            {
                string dataPath = value;

                // A trailing backslash is enforced. "C:\Downloads" is stored as "C:\Downloads\",
                // and a value that already ends in one is stored as given.
                if (dataPath.Last() != '\\')
                {
                    dataPath += "\\";
                }

                // The path is stored only when every link down to ChatSettings exists. The change
                // is raised either way, so the view reads the getter again, which returns "" in
                // that case.
                if (!(GlobalProperty is null)&&!(GlobalProperty.CurrentContext is null)&&
                    !(GlobalProperty.CurrentContext.CurrentSettings is null)&&!(GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting is null)
                    &&!(GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.ChatSettings is null)) 
                    GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.ChatSettings.DownloadPath = dataPath;

                RaisePropertyChanged(() => DownloadPath);                
            }
        }

        /// <summary>
        /// True when GetDownloadPathErrors returns anything non-null. It is false when any link in
        /// the chain is null.
        /// </summary>
        public bool DownloadPathHasError => GlobalProperty?.CurrentContext?.CurrentSettings?.EmployeeSetting?.ChatSettings?.GetDownloadPathErrors() != null;
        
        /// <summary>
        /// Builds a translated message of the form "The path (errors) did not exists". It returns
        /// an empty string when there is no error, so the view can bind the text without checking
        /// first.
        /// </summary>
        public string DownloadPathError
        {
            get
            {
                string error = "";
                if (DownloadPathHasError)
                {
                    error += StaticTranslations.Instance.Translate("The path");
                    // GetDownloadPathErrors is called again here, after DownloadPathHasError
                    // called it once, so the text shows whatever the second call returns.
                    error += " (" + GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.ChatSettings.GetDownloadPathErrors() + ") ";
                    error += StaticTranslations.Instance.Translate("did not exists");
                }
                return error;
            }
        }

        public List<int> HistoryDays
        {
            get
            {
                if (_historyDays == null)
                {
                    _historyDays = new List<int>()
                    {
                        1,
                        3,
                        5,
                        7,
                        15,
                        30
                    };
                }

                return _historyDays;
            }
        }

        /// <summary>
        /// Reads 30 when ChatSettings is missing or MaxHistoryDays is null. The setter stores the
        /// value and raises the change only when ChatSettings exists.
        /// </summary>
        public int SelectedHistoryDay
        {
            get
            {
                if(_chatSettingsAreGood)
                {
                    return GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.ChatSettings.MaxHistoryDays.GetValueOrDefault(30);
                }
                else return 30;
            }
            set {
                if (_chatSettingsAreGood)
                {
                    GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.ChatSettings.MaxHistoryDays = value;
                    RaisePropertyChanged(()=> SelectedHistoryDay);
                }
            }
        }
        /// <summary>
        /// True only when the whole chain from GlobalProperty to ChatSettings is non-null. The chat
        /// properties test it before touching ChatSettings.
        /// </summary>
        private bool _chatSettingsAreGood => GlobalProperty?.CurrentContext?.CurrentSettings?.EmployeeSetting?.ChatSettings != null;

        #endregion

        #region Calendar
        /// <summary>
        /// The getter reads false when any link down to CalendarSetting is null. The setter checks
        /// CurrentSettings and EmployeeSetting, then writes through CalendarSetting, and raises the
        /// change in every case.
        /// </summary>
        public bool UseRandomColours
        {
            get { return GlobalProperty?.CurrentContext?.CurrentSettings?.EmployeeSetting?.CalendarSetting?.UseRandomColours.GetValueOrDefault() == true; }
            set
            {
                if(!(GlobalProperty.CurrentContext.CurrentSettings is null)&& !(GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting is null))
                    GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.CalendarSetting.UseRandomColours = value;

                RaisePropertyChanged(() => UseRandomColours);
            }
        }
        /// <summary>
        /// Same null handling and notification as UseRandomColours, for showing holidays.
        /// </summary>
        public bool ShowHolidays
        {
            get { return GlobalProperty?.CurrentContext?.CurrentSettings?.EmployeeSetting?.CalendarSetting?.ShowHolidays.GetValueOrDefault() == true; }
            set
            {
                if (!(GlobalProperty.CurrentContext.CurrentSettings is null) && !(GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting is null))
                    GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.CalendarSetting.ShowHolidays = value;
                RaisePropertyChanged(() => ShowHolidays);
            }
        }
        #endregion
        #region Visuals

        public List<Tuple<string, string, string>> BusyLightColors
        {
            get
            {
                if (_busyLightColors == null)
                {
                    // Entries are listed in picker order. Each holds two colour strings around a
                    // translated display name, and the last entry uses the same string in both
                    // places.
                    _busyLightColors = new List<Tuple<string, string, string>>()
                    {
                        new Tuple<string, string, string>("#FF00FF00", StaticTranslations.Instance.Translate("Dark green"), "#FF00F68B"),
                        new Tuple<string, string, string>("#FF16FF00", StaticTranslations.Instance.Translate("Light green"), "#FF72FB6F"),
                        new Tuple<string, string, string>("#FF00FF1C", StaticTranslations.Instance.Translate("Jade green"), "#FF00F3BD"),
                        new Tuple<string, string, string>("#FFFFFF00", StaticTranslations.Instance.Translate("Yellow"), "#FFF8E58A"),
                        new Tuple<string, string, string>("#FFFF2800", StaticTranslations.Instance.Translate("Orange"), "#FFFFA467"),
                        new Tuple<string, string, string>("#FF027CF4", StaticTranslations.Instance.Translate("Turquoise blue"), "#FF00EEFF"),
                        new Tuple<string, string, string>("#FF0022FF", StaticTranslations.Instance.Translate("Light blue"), "#FF00C1FF"),
                        new Tuple<string, string, string>("#FF0000FF", StaticTranslations.Instance.Translate("Dark blue"), "#FF028EFF"),
                        new Tuple<string, string, string>("#FF1B00FF", StaticTranslations.Instance.Translate("Purple"), "#FFBE7FFE"),
                        new Tuple<string, string, string>("#FFFF0000", StaticTranslations.Instance.Translate("Red"), "#FFFF494B"),
                        new Tuple<string, string, string>("#FFF9131B", StaticTranslations.Instance.Translate("Light red"), "#FFFE89CD"),
                        new Tuple<string, string, string>("#FF7400FF", StaticTranslations.Instance.Translate("Pink"), "#FFFF54FA"),
                        new Tuple<string, string, string>("#FFFFFFFF", StaticTranslations.Instance.Translate("White"), "#FFFFFFFF")
                    };
                }

                return _busyLightColors;
            }
        }

        /// <summary>
        /// All blinking speed values in declaration order, as a new list on every read.
        /// </summary>
        public List<EnumBusyLightBlinkingSpeed> BlinkingSpeeds => ((EnumBusyLightBlinkingSpeed[])Enum.GetValues(typeof(EnumBusyLightBlinkingSpeed))).ToList();

        #endregion

        #region Application Tab

        /// <summary>
        /// The phone action settings below are bound as description strings. Getters map the enum
        /// to its description, and setters map a description back to the first enum value that has
        /// that text.
        /// </summary>
        public string SelectedWinLockAction
        {
            get => GlobalProperty.GetDescription(Settings.EmployeeSetting.OnWinLock);
            set => Settings.EmployeeSetting.OnWinLock = GlobalProperty.GetFirstValueFromDescription<EnumPhoneActions>(value);
        }
        public string SelectedScreenSaverAction
        {
            get => GlobalProperty.GetDescription(Settings.EmployeeSetting.OnScreenSaver);
            set => Settings.EmployeeSetting.OnScreenSaver = GlobalProperty.GetFirstValueFromDescription<EnumPhoneActions>(value);
        }
        /// <summary>
        /// The chosen action is applied only after a check. Outside a terminal services session,
        /// any choice other than None asks for confirmation, and answering no stores None instead.
        /// The store is deferred to a worker task that sleeps 10 ms and then writes on the UI
        /// thread.
        /// </summary>
        public string SelectedWinLoggOffAction
        {
            get => GlobalProperty.GetDescription(Settings.EmployeeSetting.OnWinLoggOff);
            set
            {
                // TerminalServerSession is true when the process runs in a remote desktop or
                // terminal services client session.
                bool inCitrix = System.Windows.Forms.SystemInformation.TerminalServerSession;

                bool returnValue = true;

                // The enum value is worked out before the dialog so that it can be tested against
                // None. Choosing None never shows the dialog.
                var enumValue = GlobalProperty.GetFirstValueFromDescription<EnumPhoneActions>(value);

                if (!inCitrix && enumValue != EnumPhoneActions.None)
                {
                    string inCitrix_0 = StaticTranslations.Instance.Translate("The calling process seems NOT to be associated with a terminal services client session");
                    string inCitrix_1 = StaticTranslations.Instance.Translate("in that case this function might not work");
                    string inCitrix_2 = StaticTranslations.Instance.Translate("Would you like to enable it anyway");
                    // The parts are translated one by one, and the joined text is passed through
                    // Translate again. ShowDialogMessage returns true for yes.
                    returnValue = MessageHandler.ShowDialogMessage(StaticTranslations.Instance.Translate("No terminal services client session detected"), StaticTranslations.Instance.Translate(inCitrix_0 + ", " + inCitrix_1 + "\r\n" + inCitrix_2 + "?"), ViewModel.Messenger.ButtonsEnum.YesNo, ViewModel.Messenger.ImageEnum.Question);
                }

                // Because the write runs later on the dispatcher, reading the property right after
                // setting it still returns the previous action until the queued write happens.
                Task.Run(() =>
                {
                    // this causes the "save" to be over written by the last value
                    System.Threading.Thread.Sleep(10);
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        // Raising after the write makes the view show None when the user declined,
                        // replacing the text it still shows from the rejected choice.
                        Settings.EmployeeSetting.OnWinLoggOff = returnValue
                            ? enumValue
                            : EnumPhoneActions.None;
                        RaisePropertyChanged(() => SelectedWinLoggOffAction);
                    });
                });
            }
        }
        public string SelectedShutDownAction
        {
            get => GlobalProperty.GetDescription(Settings.EmployeeSetting.OnShutdown);
            set => Settings.EmployeeSetting.OnShutdown = GlobalProperty.GetFirstValueFromDescription<EnumPhoneActions>(value);
        }
        public string SelectedRemoveOnStartupAction
        {
            get => GlobalProperty.GetDescription(Settings.EmployeeSetting.RemoveOnStartup);
            set => Settings.EmployeeSetting.RemoveOnStartup = GlobalProperty.GetFirstValueFromDescription<EnumPhoneActions>(value);
        }

        /// <summary>
        /// Descriptions of every phone action, the list that the action pickers above bind to.
        /// </summary>
        public List<string> PhoneActions => GlobalProperty.GetAllDescriptions<EnumPhoneActions>();

        /// <summary>
        /// Stores the chosen run option from its description and then tells GlobalProperty to
        /// re-evaluate virtualizing, so the change takes effect before saving.
        /// </summary>
        public string SelectedVirtualizingOption
        {
            get => GlobalProperty.GetDescription(Settings.EmployeeSetting.VirtualizingOption);
            set
            {
                Settings.EmployeeSetting.VirtualizingOption =
                    GlobalProperty.GetFirstValueFromDescription<EnumRunOptions>(value);
                GlobalProperty.RaiseIsVirtualizing();
            }
        }

        public List<string> RunOptions => GlobalProperty.GetAllDescriptions<EnumRunOptions>();

        #endregion

        /// <summary>
        /// The view supplies these actions. Each private opener checks its action for null, so a
        /// command whose action is not set does nothing.
        /// </summary>
        public System.Action CloseWindowAction { get; set; }

        public System.Action<SettingsViewModel> OpenRunProgramsWindowAction { get; set; }

        public System.Action<Hotkey> OpenHotkeyWindowAction { get; set; }

        public System.Action CloseHotkeyWindowAction { get; set; }

        /// <summary>
        /// Invoked by the hotkey OK and cancel paths after UpdateHotkeys, so that the view can
        /// refresh its hotkey bindings.
        /// </summary>
        public System.Action UpdateHotkeyProperties { get; set; }

        public System.Action OpenFilePathAction { get; set; }
        public System.Action OpenStateTemplateAction { get; set; }
        public System.Action OpenEditWatchWindowAction { get; set; }


        /// <summary>
        /// Created on first read and cached. Like every command below, execution runs through
        /// RelayCommandHelper.RunMethodAsync with an expression naming the command property, and
        /// CanExecute comes from RelayCommandHelper.GetCanExecuteBool for the same property.
        /// </summary>
        public RelayCommand SaveAndCloseCommand
        {
            get
            {
                if (_saveAndCloseCommand == null)
                {
                    _saveAndCloseCommand = new RelayCommand(async () =>
                        await RelayCommandHelper.RunMethodAsync(() => SaveAndCloseCommand, _saveAndCloseCommand,
                            () => SaveAndClose()), () => RelayCommandHelper.GetCanExecuteBool(() => SaveAndCloseCommand));
                }

                return _saveAndCloseCommand;
            }
        }

        public RelayCommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new RelayCommand(async () =>
                        await RelayCommandHelper.RunMethodAsync(() => CancelCommand, _cancelCommand, () => Cancel()),
                        () => RelayCommandHelper.GetCanExecuteBool(() => CancelCommand));
                }

                return _cancelCommand;
            }
        }


        /// <summary>
        /// Opens the run-programs window through OpenRunProgramsWindowAction, passing this view
        /// model.
        /// </summary>
        public RelayCommand OpenRunProgramsWindowCommand
        {
            get
            {
                if (_openRunProgramsWindowCommand == null)
                {
                    _openRunProgramsWindowCommand = new RelayCommand(async () =>
                        await RelayCommandHelper.RunMethodAsync(() => OpenRunProgramsWindowCommand, _openRunProgramsWindowCommand, () => OpenRunProgramsWindow()),
                        () => RelayCommandHelper.GetCanExecuteBool(() => OpenRunProgramsWindowCommand));
                }

                return _openRunProgramsWindowCommand;
            }
        }

        /// <summary>
        /// Begins an edit on SelectedHotkey and opens the hotkey editor for it.
        /// OkHotkeyWindowCommand or CancelHotkeyWindowCommand finishes that edit.
        /// </summary>
        public RelayCommand OpenHotkeyWindowCommand
        {
            get
            {
                if (_openHotkeyWindowCommand == null)
                {
                    _openHotkeyWindowCommand = new RelayCommand(async () =>
                        await RelayCommandHelper.RunMethodAsync(() => OpenHotkeyWindowCommand, _openHotkeyWindowCommand, () => OpenHotkeyWindow()),
                        () => RelayCommandHelper.GetCanExecuteBool(() => OpenHotkeyWindowCommand));
                }

                return _openHotkeyWindowCommand;
            }
        }
        public RelayCommand OpenEditWatchWindowCommand
        {
            get
            {
                if (_openEditWatchWindowCommand == null)
                {
                    _openEditWatchWindowCommand = new RelayCommand(async () =>
                        await RelayCommandHelper.RunMethodAsync(() => OpenEditWatchWindowCommand, _openEditWatchWindowCommand, () => OpenEditWatchWindow()),
                        () => RelayCommandHelper.GetCanExecuteBool(() => OpenEditWatchWindowCommand));
                }

                return _openEditWatchWindowCommand;
            }
        }
        public RelayCommand CancelHotkeyWindowCommand
        {
            get
            {
                if (_cancelHotkeyWindowCommand == null)
                {
                    _cancelHotkeyWindowCommand = new RelayCommand(async () =>
                        await RelayCommandHelper.RunMethodAsync(() => CancelHotkeyWindowCommand, _cancelHotkeyWindowCommand, () => CancelHotkeyWindow()),
                        () => RelayCommandHelper.GetCanExecuteBool(() => CancelHotkeyWindowCommand));
                }

                return _cancelHotkeyWindowCommand;
            }
        }

        public RelayCommand OkHotkeyWindowCommand
        {
            get
            {
                if (_okHotkeyWindowCommand == null)
                {
                    _okHotkeyWindowCommand = new RelayCommand(async () =>
                        await RelayCommandHelper.RunMethodAsync(() => OkHotkeyWindowCommand, _okHotkeyWindowCommand, () => OkHotkeyWindow()),
                        () => RelayCommandHelper.GetCanExecuteBool(() => OkHotkeyWindowCommand));
                }

                return _okHotkeyWindowCommand;
            }
        }

        public RelayCommand OpenFilePathCommand
        {
            get
            {
                if (_openFilePathCommand == null)
                {
                    _openFilePathCommand = new RelayCommand(async () =>
                        await RelayCommandHelper.RunMethodAsync(() => OpenFilePathCommand, _openFilePathCommand, () => OpenFilePath()),
                        () => RelayCommandHelper.GetCanExecuteBool(() => OpenFilePathCommand));
                }

                return _openFilePathCommand;
            }
        }

        /// <summary>
        /// Resets the chat download path to the default that ChatSettings reports.
        /// </summary>
        public RelayCommand DefaultDownloadPathCommand
        {
            get
            {
                if (_defaultDownloadPathCommand == null)
                {
                    _defaultDownloadPathCommand = new RelayCommand(async () =>
                        await RelayCommandHelper.RunMethodAsync(() => DefaultDownloadPathCommand, _defaultDownloadPathCommand,
                            () => DefaultDownloadPath()), () => RelayCommandHelper.GetCanExecuteBool(() => DefaultDownloadPathCommand));
                }

                return _defaultDownloadPathCommand;
            }
        }

        public RelayCommand OpenStateTemplateCommand
        {
            get
            {
                if (_openStateTemplateCommand == null)
                {
                    _openStateTemplateCommand = new RelayCommand(async () =>
                        await RelayCommandHelper.RunMethodAsync(() => OpenStateTemplateCommand, _openStateTemplateCommand,
                            () => OpenStateTemplateWindow()), () => RelayCommandHelper.GetCanExecuteBool(() => OpenStateTemplateCommand));
                }

                return _openStateTemplateCommand;
            }
        }
        public RelayCommand RestoreColorsCommand
        {
            get
            {
                if (_restoreColorsCommand == null)
                {
                    _restoreColorsCommand = new RelayCommand(async () =>
                        await RelayCommandHelper.RunMethodAsync(() => RestoreColorsCommand, _restoreColorsCommand,
                            () => RestoreColors()), () => RelayCommandHelper.GetCanExecuteBool(() => RestoreColorsCommand));
                }

                return _restoreColorsCommand;
            }
        }
        public RelayCommand RestoreBusyLightColorsCommand
        {
            get
            {
                if (_restoreBusyLightColorsCommand == null)
                {
                    _restoreBusyLightColorsCommand = new RelayCommand(async () =>
                        await RelayCommandHelper.RunMethodAsync(() => RestoreBusyLightColorsCommand, _restoreBusyLightColorsCommand,
                            () => RestoreBusyLightColors()), () => RelayCommandHelper.GetCanExecuteBool(() => RestoreBusyLightColorsCommand));
                }

                return _restoreBusyLightColorsCommand;
            }
        }

        /// <summary>
        /// Despite the name, these two commands change IsHidden on the phones in AllPhones, and the
        /// queue commands do the same for AllQueues.
        /// </summary>
        public RelayCommand SelectAllContactsCommand
        {
            get
            {
                if (_selectAllContactsCommand == null)
                {
                    _selectAllContactsCommand = new RelayCommand(async () =>
                        await RelayCommandHelper.RunMethodAsync(() => SelectAllContactsCommand, _selectAllContactsCommand,
                            () => SelectAllContacts()), () => RelayCommandHelper.GetCanExecuteBool(() => SelectAllContactsCommand));
                }

                return _selectAllContactsCommand;
            }
        }

        public RelayCommand DeselectAllContactsCommand
        {
            get
            {
                if (_deselectAllContactsCommand == null)
                {
                    _deselectAllContactsCommand = new RelayCommand(async () =>
                        await RelayCommandHelper.RunMethodAsync(() => DeselectAllContactsCommand, _deselectAllContactsCommand,
                            () => DeselectAllContacts()), () => RelayCommandHelper.GetCanExecuteBool(() => DeselectAllContactsCommand));
                }

                return _deselectAllContactsCommand;
            }
        }

        public RelayCommand SelectAllQueuesCommand
        {
            get
            {
                if (_selectAllQueuesCommand == null)
                {
                    _selectAllQueuesCommand = new RelayCommand(async () =>
                        await RelayCommandHelper.RunMethodAsync(() => SelectAllQueuesCommand, _selectAllQueuesCommand,
                            () => SelectAllQueues()), () => RelayCommandHelper.GetCanExecuteBool(() => SelectAllQueuesCommand));
                }

                return _selectAllQueuesCommand;
            }
        }

        public RelayCommand DeselectAllQueuesCommand
        {
            get
            {
                if (_deselectAllQueuesCommand == null)
                {
                    _deselectAllQueuesCommand = new RelayCommand(async () =>
                        await RelayCommandHelper.RunMethodAsync(() => DeselectAllQueuesCommand, _deselectAllQueuesCommand,
                            () => DeselectAllQueues()), () => RelayCommandHelper.GetCanExecuteBool(() => DeselectAllQueuesCommand));
                }

                return _deselectAllQueuesCommand;
            }
        }

        #region Softphone

        public IList<string> Microphones { get; set; }

        public IList<string> Speakers { get; set; }

        /// <summary>
        /// All HeadsetEnum values, produced by filtering the untyped Enum.GetValues array with
        /// OfType.
        /// </summary>
        public IEnumerable<HeadsetEnum> Headsets => Enum.GetValues(typeof(HeadsetEnum)).OfType<HeadsetEnum>();

        /// <summary>
        /// The headset is stored by name. An unknown or null name fails TryParse and reads as the
        /// enum's default value, and the setter stores value.ToString().
        /// </summary>
        public HeadsetEnum SelectedHeadset
        {
            get
            {
                HeadsetEnum headset = default(HeadsetEnum);
                Enum.TryParse(Settings.CurrentCompany.Softphone.Headset, out headset);
                return headset;
            }

            set
            {
                Settings.CurrentCompany.Softphone.Headset = value.ToString();
            }
        }

        /// <summary>
        /// Command that opens the ClickOnce log folder. It is built lazily like the other commands.
        /// </summary>
        private RelayCommand _openClickOnceLoggingCommand;
        public RelayCommand OpenClickOnceLoggingCommand
        {
            get
            {
                if (_openClickOnceLoggingCommand == null)
                {
                    _openClickOnceLoggingCommand = new RelayCommand(async () =>
                        await RelayCommandHelper.RunMethodAsync(() => OpenClickOnceLoggingCommand, _openClickOnceLoggingCommand, () => OpenClickOnceLog()),
                        () => RelayCommandHelper.GetCanExecuteBool(() => OpenClickOnceLoggingCommand));
                }

                return _openClickOnceLoggingCommand;
            }
        }

        /// <summary>
        /// True only when both LogFilePath and LogVerbosityLevel exist under the deployment key.
        /// The setter turns logging on or off through HandleClickOnceLogging.
        /// </summary>
        public bool ClickOneLogging
        {
            get
            {
                // CreateSubKey opens the key for writing and creates it if missing, so merely
                // reading this property can create the key.
                RegistryKey deployment = Registry.CurrentUser.CreateSubKey(REG_WINDOWS_DEPLOYMENT_CURRENT_VERSION);
                object logFilePath = deployment.GetValue("LogFilePath");
                object verbosity = deployment.GetValue("LogVerbosityLevel");

                return logFilePath != null && verbosity != null;
            }
            set
            {
                HandleClickOnceLogging(value);
            }
        }

        #endregion
        
        #region private

        private void OpenFilePath()
        {
            if (OpenFilePathAction != null)
            {
                OpenFilePathAction();
            }
        }

        /// <summary>
        /// Runs only when the view has supplied CloseHotkeyWindowAction. When SelectedHotkey
        /// matches a Windows shortcut, the user must confirm. Yes commits the edit and closes the
        /// editor, no cancels the edit and leaves the editor open. Without a match the edit is
        /// committed and the editor closes. With no SelectedHotkey nothing is committed or closed.
        /// </summary>
        private void OkHotkeyWindow()
        {
            if (CloseHotkeyWindowAction != null)
            {
                // UpdateHotkeys and the view callback run before the Windows hotkey check, and
                // they run only when the view supplied UpdateHotkeyProperties.
                if (UpdateHotkeyProperties != null)
                {
                    UpdateHotkeys();
                    UpdateHotkeyProperties();
                }

                if (SelectedHotkey != null)
                {
                    // The match compares Key and the nullable modifiers. For example, Key "C" with
                    // Ctrl true and Alt and Shift false matches the copy entry. A hotkey whose Alt
                    // is null does not match an entry with Alt false, because nullable equality
                    // treats null and false as different.
                    var hk = _invalidHotkeys.FirstOrDefault(h => (IsHotkeysEqual(h, SelectedHotkey)));
                    if (hk != null)
                    {
                        string denyEdit_0 = StaticTranslations.Instance.Translate("Micorsoft Windows uses the hotkey to");
                        string denyEdit_1 = StaticTranslations.Instance.Translate("Would you like to use the hotkey anyway?");
                        string temp = StaticTranslations.Instance.Translate(hk.Type);
                        // The message shows the translated Type of the matching Windows entry
                        // between the two translated sentences. The title text is passed
                        // untranslated.
                        var dialog = MessageHandler.ShowDialogMessage("Microsoft Windows hotkey", denyEdit_0 + ":\r\n\"" + temp + "\"\r\n" + denyEdit_1, ViewModel.Messenger.ButtonsEnum.YesNo, ViewModel.Messenger.ImageEnum.Question);
                        if (dialog)
                        {
                            SelectedHotkey.EndEdit();
                            CloseHotkeyWindowAction();
                        }
                        else
                        {
                            // Declining keeps the editor open, because CloseHotkeyWindowAction is
                            // not called on this path.
                            SelectedHotkey.CancelEdit();
                        }
                    }
                    else
                    {
                        SelectedHotkey.EndEdit();
                        CloseHotkeyWindowAction();
                    }

                }
            }
        }

        /// <summary>
        /// Closes the editor first, then refreshes through UpdateHotkeys and the view callback,
        /// then clears the selected hotkey's key and flags to null and calls CancelEdit. Because
        /// CancelEdit runs last, the remaining values depend on what Hotkey.CancelEdit does after
        /// the nulls are written.
        /// </summary>
        private void CancelHotkeyWindow()
        {
            if (CloseHotkeyWindowAction != null)
            {
                CloseHotkeyWindowAction();

                if (UpdateHotkeyProperties != null)
                {
                    UpdateHotkeys();
                    UpdateHotkeyProperties();
                }

                if (SelectedHotkey != null)
                {
                    SelectedHotkey.Alt = null;
                    SelectedHotkey.Ctrl = null;
                    SelectedHotkey.IsActive = null;
                    SelectedHotkey.Key = null;
                    SelectedHotkey.Shift = null;
                    SelectedHotkey.CancelEdit();
                    // Raised so that the view reads the selected hotkey again after CancelEdit.
                    RaisePropertyChanged(() => SelectedHotkey);
                }
            }
        }
        
        private void OpenEditWatchWindow()
        {
            if (OpenEditWatchWindowAction != null)
            {
                OpenEditWatchWindowAction();
            }
        }

        /// <summary>
        /// BeginEdit must come before the window opens so that OkHotkeyWindow's EndEdit and
        /// CancelHotkeyWindow's CancelEdit have an edit to finish. Reading SelectedHotkey here
        /// defaults it to the first member if none is set.
        /// </summary>
        private void OpenHotkeyWindow()
        {
            if (OpenHotkeyWindowAction != null)
            {
                SelectedHotkey.BeginEdit();
                OpenHotkeyWindowAction(SelectedHotkey);
            }
        }


        /// <summary>
        /// Sets the default through the DownloadPath setter, so the trailing backslash rule and the
        /// change notification apply. Nothing happens when any link down to ChatSettings is null.
        /// </summary>
        private void DefaultDownloadPath()
        {
            if (!(GlobalProperty is null) && !(GlobalProperty.CurrentContext is null) &&
                    !(GlobalProperty.CurrentContext.CurrentSettings is null) && !(GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting is null)
                    && !(GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.ChatSettings is null))
                DownloadPath = GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.ChatSettings.GetDefaultDownloadPath();
        }
        /// <summary>
        /// Opens the state template window only for users with UpdateAllStatesAccess who also have
        /// the action supplied by the view.
        /// </summary>
        public void OpenStateTemplateWindow()
        {
            if (GlobalProperty.HaveAccess(Functions.UpdateAllStatesAccess))
                if (OpenStateTemplateAction != null)
                {
                    OpenStateTemplateAction();
                }
        }

        /// <summary>
        /// Both restore methods reset colours inside EmployeeSetting.VisualSetting, which is still
        /// under the edit started in LoadData.
        /// </summary>
        public void RestoreColors()
        {
            Settings.EmployeeSetting.VisualSetting.DefaultColors();
        }

        public void RestoreBusyLightColors()
        {
            Settings.EmployeeSetting.VisualSetting.DefaultBusyLightColors();
        }

        /// <summary>
        /// Passes this instance so that the run-programs window can call RaiseProperties and
        /// refresh the two counts when it closes.
        /// </summary>
        public void OpenRunProgramsWindow()
        {
            if (OpenRunProgramsWindowAction != null)
            {
                OpenRunProgramsWindowAction(this);
            }
        }

        /// <summary>
        /// Sets IsHidden on each phone in AllPhones, so the selected contact's own phones, DDI
        /// numbers, custom phones and speed dials are never changed.
        /// </summary>
        public void SelectAllContacts()
        {
            foreach (IPhoneItem ele in AllPhones)
            {
                ele.IsHidden = false;
            }
        }

        public void DeselectAllContacts()
        {
            foreach (IPhoneItem ele in AllPhones)
            {
                ele.IsHidden = true;
            }
        }

        /// <summary>
        /// Only queues in AllQueues are changed, so no-show queues keep their IsHidden value.
        /// </summary>
        public void SelectAllQueues()
        {
            foreach (QueueElement ele in AllQueues)
            {
                ele.IsHidden = false;
            }
        }

        public void DeselectAllQueues()
        {
            foreach (QueueElement ele in AllQueues)
            {
                ele.IsHidden = true;
            }
        }

        /// <summary>
        /// Discards the edits started in LoadData by calling CancelEdit on Settings, then closes
        /// the window if an action is supplied. Selections already written back to GlobalProperty
        /// or to contacts are not part of that edit.
        /// </summary>
        private void Cancel()
        {
            Settings.CancelEdit();

            if (CloseWindowAction != null)
            {
                CloseWindowAction();
            }
        }
        
        /// <summary>
        /// Returns at once while a save is running. Otherwise it ends the company edit and then the
        /// employee edit, runs SaveData, removes unwanted mobiles from the global contact,
        /// refreshes speed dials or elements, closes the window and clears the guard.
        /// </summary>
        private void SaveAndClose()
        {
            if (CurrentlySaving)
            {
                return;
            }

            CurrentlySaving = true;
            // EndEdit commits the edits started in LoadData before SaveData reads the settings and
            // pushes them out.
            Settings.CurrentCompany.EndEdit();
            Settings.EmployeeSetting.EndEdit();

            SaveData();

            // Only the first mobile with ExtensionInt 0 is removed, such as one stored from the
            // empty placeholder in Mobiles. Any others stay.
            if (GlobalProperty.SelectedContact?.MobilePhones != null)
            {
                IPhoneItem mobile =
                    GlobalProperty.SelectedContact.MobilePhones
                        .Where(m => m.ExtensionInt == 0).FirstOrDefault();

                if (mobile != null)
                {
                    GlobalProperty.SelectedContact.RemovePhone(mobile);
                }
            }

            if (GlobalProperty.SelectedContact?.MobilePhones != null)
            {
                // When the contact cannot send SMS and has no MobileForSMS, the first remaining
                // mobile is removed as well.
                if (GlobalProperty.SelectedContact.IsSMSSendable == false
                    && GlobalProperty.SelectedContact.MobileForSMS == null)
                {
                    GlobalProperty.SelectedContact.RemoveMobiles(GlobalProperty.SelectedContact.MobilePhones.FirstOrDefault());
                }
            }

            // A changed default extension refreshes the speed dials through the communicator
            // handler. Otherwise GlobalProperty.UpdateElements runs, so exactly one of the two
            // refreshes happens on each save.
            if (defaultExtensionChanged)
            {
                defaultExtensionChanged = false;
                GlobalProperty.CurrentContext.CommunicatorHandler.UpdateSpeedDails();
            }
            else
                GlobalProperty.UpdateElements();

            if (CloseWindowAction != null)
            {
                CloseWindowAction();
            }

            // The guard is cleared only after the window close action has run.
            CurrentlySaving = false;
        }

        /// <summary>
        /// Walks every ordered pair of distinct members and compares each pair with IsHotkeysEqual.
        /// Each HotkeyMembers read rebuilds the member list, and with it any missing hotkeys.
        /// </summary>
        private void UpdateHotkeys()
        {
            for (int i = 0; i < HotkeyMembers.Count; i++)
            {
                bool allreadySet = false;

                for (int j = 0; j < HotkeyMembers.Count; j++)
                {
                    if (i != j)
                    {
                        allreadySet = IsHotkeysEqual(HotkeyMembers[i], HotkeyMembers[j]) || allreadySet;
                    }
                }
            }
        }

        /// <summary>
        /// Key is compared as an ordinal, case-sensitive string, and the modifiers as nullable
        /// bools. Two hotkeys with all fields null are equal, and IsActive and Type are ignored.
        /// </summary>
        private bool IsHotkeysEqual(Hotkey obj1, Hotkey obj2)
        {
            return obj1.Key == obj2.Key
                  && obj1.Alt == obj2.Alt
                  && obj1.Ctrl == obj2.Ctrl
                  && obj1.Shift == obj2.Shift;
        }

        #endregion

        /// <summary>
        /// Refreshes the two run-program counts, which have no change notification of their own.
        /// </summary>
        public void RaiseProperties()
        {
            RaisePropertyChanged(()=> AutoRunProgramsCount);
            RaisePropertyChanged(()=> RunProgramsCount);
        }

        /// <summary>
        /// Must run before the window is shown. It fills EmployeeID from a previous selection when
        /// it is missing, starts the edits on both settings sections, seeds the selections from the
        /// global contact and loads softphone devices when the user has access. Exceptions are
        /// logged, and the remaining steps are skipped.
        /// </summary>
        public void LoadData()
        {
            try
            {
                // SelectedContact here is still whatever this view model held before. On the first
                // load it is null and the step does nothing.
                if (!Settings.CurrentCompany.EmployeeID.HasValue&&SelectedContact!=null)
                {
                    Settings.CurrentCompany.EmployeeID = SelectedContact.DTO.ID;
                }

                CompanySettings = Settings.CurrentCompany;
                // BeginEdit runs before the selection setters below, so their writes to
                // EmployeeID, Extension, IP and SMSExtension happen inside the edit that Cancel or
                // SaveAndClose finishes.
                Settings.CurrentCompany.BeginEdit();
                Settings.EmployeeSetting.BeginEdit();

                if (GlobalProperty.SelectedContact != null)
                {
                    // The SelectedContact setter first picks the first phone and mobile. The next
                    // two lines replace those picks with the contact's stored default extension
                    // and SMS mobile.
                    SelectedContact = GlobalProperty.SelectedContact;
                    SelectedPhoneItem = SelectedContact.DefaultExtension;
                    SelectedMobileItem = SelectedContact.MobileForSMS;
                }
                else
                {
                    SelectedContact = null;
                    SelectedPhoneItem = null;
                    SelectedMobileItem = null;
                }


                // Softphone device lists are loaded only for users with SoftphoneAccess, and
                // inside LoadSoftphoneData only when the softphone is active.
                if (GlobalProperty.HaveAccess(Functions.SoftphoneAccess))
                {
                    LoadSoftphoneData();
                }
                
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "LoadData()");
            }
        }

        /// <summary>
        /// MVVM Light's Send calls recipients synchronously, so the speaker and microphone lists
        /// put on the properties message by a recipient are there when Send returns. Errors are
        /// logged.
        /// </summary>
        private void LoadSoftphoneData()
        {
            try
            {
                if (Settings.CurrentCompany.Softphone.IsActive.GetValueOrDefault())
                {
                    SoftphoneLoadConfigMessage msg = new SoftphoneLoadConfigMessage();
                    // Asks the softphone side to load its configuration before the device
                    // properties are requested.
                    Messenger.Default.Send(new SoftphoneLoadConfigMessage());

                    SoftphoneGetPropertiesMessage msg2 = new SoftphoneGetPropertiesMessage();
                    Messenger.Default.Send(msg2);

                    // The device lists are plain auto properties, so each one is raised explicitly
                    // after it is assigned.
                    Speakers = msg2.AllSpeakers;
                    RaisePropertyChanged(()=> Speakers);

                    Microphones = msg2.AllMicrophones;
                    RaisePropertyChanged(()=>Microphones);
                }

            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "LoadSoftphoneData()");
            }
        }

        /// <summary>
        /// Pushes the window's choices out. It writes the default extension, clears contact links
        /// on shared phones, adds and records the SMS mobile, publishes the contact and default
        /// phone globally, applies the access and display flags, reloads click functions, stores
        /// three hotkeys, saves softphone settings and signals that settings changed. Any exception
        /// is logged, and the remaining steps are skipped.
        /// </summary>
        public void SaveData()
        {
            try
            {
                if (SelectedContact != null)
                {
                    SelectedContact.DefaultExtension = SelectedPhoneItem;

                    // For the contact's shared phones, ContactElements is emptied before the SMS
                    // mobile is attached below.
                    SelectedContact.Phones.Where(p => p.SharedPhone).ToList().ForEach(p => p.ContactElements.Clear());

                    // The SMS mobile is added to the contact only when it is not already among its
                    // phones. A shared mobile or the placeholder from Mobiles therefore becomes
                    // the contact's own phone at this point.
                    if (SelectedContact.Phones.Contains(SelectedMobileItem) == false && SelectedMobileItem != null)
                    {
                        SelectedContact.AddPhone(SelectedMobileItem);
                    }

                    SelectedContact.MobileForSMS = SelectedMobileItem;
                }

                // The global contact and default phone are updated even when SelectedContact is
                // null, which clears them globally.
                GlobalProperty.SelectedContact = SelectedContact;
                GlobalProperty.SetDefaultPhoneItem(SelectedPhoneItem);

                // Users without ShowCallerHistory access always end up with the option off,
                // whatever the window showed.
                if (!GlobalProperty.HaveAccess(Functions.ShowCallerHistory))
                {
                    Settings.EmployeeSetting.ShowCallerHistory = false;
                }

                // The DataContext's DDI display flag follows the employee's ShowExternalNumbers
                // setting, and null counts as off.
                GlobalProperty.CurrentContext.DataContext.ShowDDI = Settings.EmployeeSetting.ShowExternalNumbers.GetValueOrDefault();
                
                SaveClickFunction();

                // Only the answer, hangup and call hotkeys are passed to HotkeyData, with null
                // flags passed as false. Reading these properties can create missing hotkeys.
                Communicator.HotkeyData.SetData(Communicator.HotkeyData.Answer, AnswerHotkey.IsActive.GetValueOrDefault(), AnswerHotkey.Key, AnswerHotkey.Ctrl.GetValueOrDefault(), AnswerHotkey.Shift.GetValueOrDefault(), AnswerHotkey.Alt.GetValueOrDefault());
                Communicator.HotkeyData.SetData(Communicator.HotkeyData.Hangup, HangupHotkey.IsActive.GetValueOrDefault(), HangupHotkey.Key, HangupHotkey.Ctrl.GetValueOrDefault(), HangupHotkey.Shift.GetValueOrDefault(), HangupHotkey.Alt.GetValueOrDefault());
                Communicator.HotkeyData.SetData(Communicator.HotkeyData.Call, CallHotkey.IsActive.GetValueOrDefault(), CallHotkey.Key, CallHotkey.Ctrl.GetValueOrDefault(), CallHotkey.Shift.GetValueOrDefault(), CallHotkey.Alt.GetValueOrDefault());

                SaveSoftPhone();

                MessageHandler.SettingsChanged();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "SaveData()");
            }
        }

        /// <summary>
        /// Sends the save message only for users with softphone access whose company softphone is
        /// active. Errors are logged.
        /// </summary>
        private void SaveSoftPhone()
        {
            try
            {
                if (GlobalProperty.HaveAccess(Functions.SoftphoneAccess))
                {
                    if (Settings.CurrentCompany.Softphone.IsActive.GetValueOrDefault())
                    {
                        Messenger.Default.Send(new SoftphoneSaveConfigMessage());
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "SaveSoftPhone()");
            }
        }

        /// <summary>
        /// Sends ClickFunctionLoadDataMessage so that a recipient can reload click function data
        /// from the saved settings.
        /// </summary>
        private void SaveClickFunction()
        {
            Messenger.Default.Send(new ClickFunctionLoadDataMessage());
        }

        #region Settings  

        /// <summary>
        /// Returns the ClickOnce shortcut path used for autostart. It tries
        /// Programs\company\product.appref-ms, then Programs\product\product.appref-ms, and falls
        /// back to the entry assembly's location. Example: company "A" and product "B" give
        /// "...\Programs\A\B.appref-ms" if that file exists.
        /// </summary>
        public string GetStartupProgramName()
        {
            string company = string.Empty;
            string productName = string.Empty;

            company = GlobalProperty.WlCompany;
            productName = GlobalProperty.WlProductName;

            // With a debugger attached, fixed names replace the company and product values taken
            // from GlobalProperty.
            if (Debugger.IsAttached)
            {
                company = "zalmenix";
                productName = "zalmenix Communicator";
            }

            // Plain concatenation with backslashes. A company or product name containing path
            // characters becomes part of the path as written.
            string app = Environment.GetFolderPath(Environment.SpecialFolder.Programs) + "\\" + company + "\\" +
                         productName + ".appref-ms";

            if (!File.Exists(app))
            {
                app = Environment.GetFolderPath(Environment.SpecialFolder.Programs) + "\\" + productName + "\\" +
                      productName + ".appref-ms";
            }

            if (!File.Exists(app))
            {
                // Local dev enviornment
                app = System.Reflection.Assembly.GetEntryAssembly().Location;
            }

            return app;
        }

        /// <summary>
        /// Writes the autostart value for this app under HKCU Run, then removes duplicate HKCU
        /// values that point at the same target. For HKLM, which is opened read-only, it writes a
        /// .reg file with deletion entries for matching values and runs regedit silently on it,
        /// once for the 64-bit view and once for the 32-bit view.
        /// </summary>
        public void CheckAutoRunRegistry()
        {
            string path = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";

            string app = GetStartupProgramName();
            // Opened writable because values are set and deleted under this key.
            RegistryKey regKey = Registry.CurrentUser.OpenSubKey(path, true);
            // The value is named after GlobalProperty.Title, and its data is the path from
            // GetStartupProgramName, the same text that the comparison below uses.
            regKey.SetValue(GlobalProperty.Title, GetStartupProgramName());

            string[] valuenames = regKey.GetValueNames();
            Dictionary<string, object> filteredValues = new Dictionary<string, object>();

            foreach (var item in valuenames)
            {
                // Only values whose data text equals the app path exactly are collected, which
                // includes the value just written.
                string val = regKey.GetValue(item).ToString();
                if (val == app)
                {
                    filteredValues.Add(item, regKey.GetValue(item));
                }
            }
            // The number of matching values to keep: 1 when RunAtStartup is on, 0 when it is off.
            int a = GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.RunAtStartup.GetValueOrDefault() ? 1 : 0;
            // Deletes every matching value from index a onward. With RunAtStartup on and three
            // matches, entries 1 and 2 go and the first collected entry stays. With it off, every
            // match goes, including the value written above.
            for (int i = a; i < filteredValues.Count && filteredValues.Count > a; i++)
            {
                regKey.DeleteValue(filteredValues.ElementAt(i).Key);
            }

            regKey.Close();

            // The 64-bit registry view of HKLM is opened explicitly, so the result does not depend
            // on the process's own bitness.
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using (RegistryKey subkey = key.OpenSubKey(path, false))
                {
                    string[] valuenames64 = subkey.GetValueNames();
                    Dictionary<string, object> filteredValues64 = new Dictionary<string, object>();

                    foreach (var item64 in valuenames64)
                    {
                        if (subkey.GetValue(item64).ToString() == app)
                        {
                            filteredValues64.Add(item64, subkey.GetValue(item64));
                        }
                    }
                    subkey.Close();
                    if(filteredValues64.Count > 0)
                    {
                        // The relative file name resolves against the current working directory,
                        // and the 32-bit pass below writes to the same file again.
                        StreamWriter regFile = new StreamWriter("AutoRunNoDouble.reg");
                        regFile.WriteLine("Windows Registry Editor Version 5.00");
                        regFile.WriteLine();
                        foreach (var item64 in filteredValues64.Keys)
                        {
                            regFile.WriteLine("[HKEY_LOCAL_MACHINE\\" + path + "]");
                            // In .reg syntax, a value name followed by =- deletes that value when
                            // regedit imports the file.
                            regFile.WriteLine("\"" + item64 + "\"=-");
                            regFile.WriteLine();
                        }
                        regFile.Close();
                        string regFilePath = Path.GetFullPath("AutoRunNoDouble.reg");
                        // Collapses any doubled backslash in the full path to a single one before
                        // the path is quoted for regedit.
                        regFilePath = regFilePath.Replace("\\\\", "\\");

                        
                        ProcessStartInfo psinfo = new ProcessStartInfo();
                        // UseShellExecute with the runas verb asks Windows to start regedit
                        // elevated. /s imports the file without a confirmation dialog.
                        psinfo.FileName = @"C:\Windows\regedit.exe";
                        psinfo.UseShellExecute = true;
                        psinfo.Verb = "runas";
                        psinfo.Arguments = @" /s " + "\"" + regFilePath + "\"";
                        psinfo.RedirectStandardError = false;
                        psinfo.RedirectStandardOutput = false;
                        System.Diagnostics.Process.Start(psinfo);
                    }
                }
            }
            using (RegistryKey key32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                using (RegistryKey subkey = key32.OpenSubKey(path, false))
                {
                    string[] valuenames32 = subkey.GetValueNames();
                    Dictionary<string, object> filteredValues32 = new Dictionary<string, object>();

                    foreach (var item32 in valuenames32)
                    {
                        if (subkey.GetValue(item32).ToString() == app)
                        {
                            filteredValues32.Add(item32, subkey.GetValue(item32));
                        }
                    }
                    subkey.Close();
                    if (filteredValues32.Count > 0)
                    {
                        StreamWriter regFile = new StreamWriter("AutoRunNoDouble.reg");
                        regFile.WriteLine("Windows Registry Editor Version 5.00");
                        regFile.WriteLine();
                        foreach (var item32 in filteredValues32.Keys)
                        {
                            regFile.WriteLine("[HKEY_LOCAL_MACHINE\\" + path + "]");
                            regFile.WriteLine("\"" + item32 + "\"=-");
                            regFile.WriteLine();
                        }
                        regFile.Close();
                        string regFilePath = Path.GetFullPath("AutoRunNoDouble.reg");
                        regFilePath = regFilePath.Replace("\\\\", "\\");
                        // The 32-bit pass starts regedit with the same silent import but without
                        // the runas verb.
                        System.Diagnostics.Process.Start("regedit.exe", " /s " + "\"" + regFilePath + "\"");
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Copies the phone's IP, or null, into the company settings only when LockIP is exactly
        /// false. A null LockIP compares unequal to false, so it leaves the IP unchanged, as true
        /// does.
        /// </summary>
        private void SetIp(IPhoneItem phone)
        {
            if (Settings.CurrentCompany.LockIP == false)
            {
                if (phone != null)
                {
                    Settings.CurrentCompany.IP = phone.PhoneIp;
                }
                else
                {
                    Settings.CurrentCompany.IP = null;
                }
            }
        }
        
        #region CLICKONE logging

        /// <summary>
        /// Turning logging off deletes both deployment values, and DeleteValue without the
        /// throwOnMissing flag throws ArgumentException if either is absent. Turning it on points
        /// LogFilePath at installation.log in a Logs folder under the user's documents, which is
        /// created if needed, and sets LogVerbosityLevel to 1.
        /// </summary>
        private void HandleClickOnceLogging(bool value)
        {
            RegistryKey deployment = Registry.CurrentUser.CreateSubKey(REG_WINDOWS_DEPLOYMENT_CURRENT_VERSION);

            if (!value)
            {
                deployment.DeleteValue("LogFilePath");
                deployment.DeleteValue("LogVerbosityLevel");
                RaisePropertyChanged(()=> ClickOneLogging);
                return;
            }

            // SpecialFolder.Personal is the user's documents folder.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            string logPath = Path.Combine(path, "Logs");
            if (!Directory.Exists(logPath))
            {
                Directory.CreateDirectory(logPath);
            }

            logPath = Path.Combine(logPath, "installation.log");
            deployment.SetValue("LogFilePath", logPath);
            // The verbosity is stored from an int, which the registry API writes as a DWORD.
            deployment.SetValue("LogVerbosityLevel", 1);
            // Raised so that the view reads ClickOneLogging again, which checks the registry
            // rather than a cached flag.
            RaisePropertyChanged(() => ClickOneLogging);
        }

        /// <summary>
        /// Does nothing unless logging is on and LogFilePath exists. It removes the
        /// "installation.log" text from the stored path and opens the remaining folder through the
        /// shell, or shows a translated error when the folder is missing.
        /// </summary>
        public void OpenClickOnceLog()
        {
            if (!ClickOneLogging)
            {
                return;
            }

            RegistryKey deployment = Registry.CurrentUser.CreateSubKey(REG_WINDOWS_DEPLOYMENT_CURRENT_VERSION);
            object path = deployment.GetValue("LogFilePath");

            if(path == null)
            {
                return;
            }

            // Example: "...\Documents\Logs\installation.log" becomes "...\Documents\Logs\".
            // Replace removes every occurrence of the text, not only the trailing file name.
            path = path.ToString().Replace("installation.log", "");

            // Process.Start with a folder path opens it with the shell's default handler for
            // folders.
            if (!Directory.Exists(path.ToString()))
            {
                MessageBox.Show(StaticTranslations.Instance.Translate("Directory not found"), StaticTranslations.Instance.Translate("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
                Process.Start(path.ToString());
        }

        #endregion

    }
}
