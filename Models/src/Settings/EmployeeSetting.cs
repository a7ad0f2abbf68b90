/*
 * Holds the employee's settings as typed properties over a SettingGroup. Each property reads and
 * writes a Setting named after itself through SettingBase.Get and Set. Each nested object (window
 * position, chat, calendar, visual) lives in a sub-group named after the property that returns it.
 * Hotkeys are the sub-groups named Hotkey, and ChatSetting and VisualSetting add helpers for the
 * download folder and for per-state colours.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Communicator.Services.DTO;
using Models.Settings.Datalayer;

namespace Models.Settings
{
    /// <summary>The logged-in employee's own settings (the same in every company).</summary>
    public class EmployeeSetting : SettingBase
    {
        /// <summary>
        /// Name given to every hotkey sub-group: AddHotkey renames each added group to it and
        /// Hotkeys selects groups by it, so both depend on this one value.
        /// </summary>
        public const string HotkeyGroupName = nameof(Hotkey);

        public EmployeeSetting(SettingGroup group, IDataContext dataContext) : base(group, dataContext)
        {
        }

        /// <summary>
        /// No property passes a name, so each setting is stored under the property's own name, and
        /// renaming a property leaves the stored value unread.
        /// </summary>
        public int? CurrentCompanyID { get => Get<int?>(); set => Set(value); }
        public string Language { get => Get<string>(); set => Set(value); }
        public int? StartupState { get => Get<int?>(); set => Set(value); }
        public bool? ChangeStateOnStartup { get => Get<bool?>(); set => Set(value); }
        /// <summary>
        /// Reads as an empty string, not null, when the setting is missing or holds no value.
        /// </summary>
        public string QueueOrderedList { get => Get<string>(""); set => Set(value); }
        public int? ShowWindowOnPhoneEvent { get => Get<int?>(); set => Set(value); }

        /// <summary>
        /// A missing or unparsable value reads as the enum's zero value, and Set stores the member
        /// name, which Get parses back.
        /// </summary>
        public EnumPhoneActions OnWinLock { get => Get<EnumPhoneActions>(); set => Set(value); }
        public EnumPhoneActions OnScreenSaver { get => Get<EnumPhoneActions>(); set => Set(value); }
        public EnumPhoneActions OnWinLoggOff { get => Get<EnumPhoneActions>(); set => Set(value); }
        public EnumPhoneActions OnShutdown { get => Get<EnumPhoneActions>(); set => Set(value); }
        public EnumPhoneActions RemoveOnStartup { get => Get<EnumPhoneActions>(); set => Set(value); }
        public EnumRunOptions VirtualizingOption { get => Get<EnumRunOptions>(); set => Set(value); }

        /// <summary>
        /// Unlike the other flags, this reads false rather than null when nothing is stored.
        /// </summary>
        public bool? UseHotkeys { get => Get<bool?>(false); set => Set(value); }
        public bool? KeepSearchOnCall { get => Get<bool?>(); set => Set(value); }
        public bool? AutoAnswer { get => Get<bool?>(); set => Set(value); }
        public bool? UseBusyLight { get => Get<bool?>(); set => Set(value); }
        public bool? NotUseAsterisk { get => Get<bool?>(); set => Set(value); }
        public bool? UseTelLink { get => Get<bool?>(); set => Set(value); }
        public bool? UrlCallService { get => Get<bool?>(); set => Set(value); }
        public bool? ShowWindowOnCallEvent { get => Get<bool?>(); set => Set(value); }
        public bool? ShowStatusOldPriorty { get => Get<bool?>(); set => Set(value); }
        public bool? ShowMobileExtensionInQueues { get => Get<bool?>(); set => Set(value); }
        public bool? ShowExternalNumbers { get => Get<bool?>(); set => Set(value); }
        public bool? ShowCallerHistory { get => Get<bool?>(); set => Set(value); }
        public bool? RunAtStartup { get => Get<bool?>(); set => Set(value); }
        public bool? HandleAllTransfersOnBackend { get => Get<bool?>(); set => Set(value); }
        public bool? AlternativePhoneControl { get => Get<bool?>(); set => Set(value); }
        public bool? CloseToTray { get => Get<bool?>(); set => Set(value); }
        public bool? NeverUnfoldContacts { get => Get<bool?>(); set => Set(value); }
        public bool? ForceUpdate { get => Get<bool?>(); set => Set(value); }
        public bool? ConvertedOldDNDActions { get => Get<bool?>(); set => Set(value); }
        public bool? Headset { get => Get<bool?>(); set => Set(value); }

        /// <summary>
        /// Each read finds or makes a sub-group named after the property and returns the same
        /// cached wrapper for it, so merely reading adds an empty group to the DTO.
        /// </summary>
        public WindowPosition MainWindowWindowPosition => Child(g => new WindowPosition(g, DataContext));
        public ChatSetting ChatSettings => Child(g => new ChatSetting(g, DataContext));
        public CalendarSetting CalendarSetting => Child(g => new CalendarSetting(g, DataContext));
        public VisualSetting VisualSetting => Child(g => new VisualSetting(g, DataContext));

        /// <summary>
        /// A new list is built on every read, so adding to or removing from it stores nothing;
        /// AddHotkey is the way in. Wrappers for groups already seen are reused.
        /// </summary>
        public List<Hotkey> Hotkeys => Children(HotkeyGroupName, g => new Hotkey(g, DataContext));

        public void AddHotkey(Hotkey hotkey)
        {
            // Renames the hotkey's group, attaches it unless already present and caches the
            // wrapper; the event is raised by hand because Hotkeys has no setter to raise it.
            AddChild(HotkeyGroupName, hotkey);
            RaisePropertyChanged(nameof(Hotkeys));
        }
    }

    public class ChatSetting : SettingBase
    {
        public ChatSetting(SettingGroup group, IDataContext dataContext) : base(group, dataContext)
        {
        }

        public string DownloadPath { get => Get<string>(); set => Set(value); }
        public int? MaxHistoryDays { get => Get<int?>(); set => Set(value); }

        /// <summary>The download path when that folder does not exist, otherwise null.</summary>
        public string GetDownloadPathErrors()
        {
            var path = DownloadPath;
            // A null or empty path counts as no error, so only a set path that is not an existing
            // directory is returned.
            return string.IsNullOrEmpty(path) || Directory.Exists(path) ? null : path;
        }

        /// <summary>The Downloads folder of the Windows user.</summary>
        public string GetDefaultDownloadPath()
        {
            // Only builds the path under the user profile and does not check that the folder
            // exists.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        }
    }

    public class CalendarSetting : SettingBase
    {
        public CalendarSetting(SettingGroup group, IDataContext dataContext) : base(group, dataContext)
        {
        }

        public bool? UseRandomColours { get => Get<bool?>(); set => Set(value); }
        public bool? ShowHolidays { get => Get<bool?>(); set => Set(value); }
    }

    /// <summary>The colours of the phone states in the lists and on the busy light (ARGB hex, e.g. #FF00FF00).</summary>
    public class VisualSetting : SettingBase
    {
        /// <summary>
        /// Defaults per state name, used by GetColor when no Color&lt;state&gt; setting is stored
        /// and written out in full by DefaultColors.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> DefaultStateColors = new Dictionary<string, string>
        {
            ["Available"] = "#FF5CB85C", ["Ringing"] = "#FFF0AD4E", ["InCall"] = "#FFD9534F",
            ["DND"] = "#FF8B0000", ["Pause"] = "#FF337AB7", ["Offline"] = "#FF9E9E9E"
        };

        public static readonly IReadOnlyDictionary<string, string> DefaultBusyLightStateColors = new Dictionary<string, string>
        {
            ["Available"] = "#FF00FF00", ["Ringing"] = "#FFFFFF00", ["InCall"] = "#FFFF0000",
            ["DND"] = "#FFFF0000", ["Pause"] = "#FF0000FF", ["Offline"] = "#FFFFFFFF"
        };

        public VisualSetting(SettingGroup group, IDataContext dataContext) : base(group, dataContext)
        {
        }

        public EnumBusyLightBlinkingSpeed BusyLightBlinkingSpeed { get => Get<EnumBusyLightBlinkingSpeed>(); set => Set(value); }

        /// <summary>
        /// The key is passed explicitly instead of coming from the caller name: GetColor("Ringing")
        /// reads the setting ColorRinging and, if none is stored, returns the Ringing default. A
        /// state missing from the table with nothing stored gives null.
        /// </summary>
        public string GetColor(string state) => Get(DefaultStateColors.TryGetValue(state, out var c) ? c : null, "Color" + state);
        public void SetColor(string state, string color) => Set(color, "Color" + state);
        public string GetBusyLightColor(string state) => Get(DefaultBusyLightStateColors.TryGetValue(state, out var c) ? c : null, "BusyLight" + state);
        public void SetBusyLightColor(string state, string color) => Set(color, "BusyLight" + state);

        public void DefaultColors()
        {
            // Every default is written as an explicit setting, so the stored colours no longer
            // depend on the table; states already holding that value raise no change event.
            foreach (var state in DefaultStateColors.Keys) SetColor(state, DefaultStateColors[state]);
        }

        public void DefaultBusyLightColors()
        {
            foreach (var state in DefaultBusyLightStateColors.Keys) SetBusyLightColor(state, DefaultBusyLightStateColors[state]);
            // Resetting the busy light colours also resets the blinking speed to None.
            BusyLightBlinkingSpeed = EnumBusyLightBlinkingSpeed.None;
        }
    }
}
