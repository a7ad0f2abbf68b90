/*
 * Keeps the logged-in employee's CommunicatorSetting, built from a SettingGroup. The group comes
 * from the server through Service, else from a JSON copy in the user settings stored under a key
 * per employee, else it is a new empty group. HandleSettingsAfterLogin does the loading; Start
 * calls it, and so does the CurrentSettings getter the first time it is read while Service is set.
 * Each successful server read and each save refreshes the local copy, and every load sends
 * SettingsHaveBeenLoadedMessage. SaveSettings needs Service; DeleteAllSettings still resets
 * locally without it, and Dispose drops it.
 */
using System;
using BackendService.WCF.DataService.Contracts;
using Communicator.Services.Contracts;
using Communicator.Services.Contracts.CallBack;
using Communicator.Services.DTO;
using GalaSoft.MvvmLight.Messaging;
using Helpers;
using Models;
using Models.Interfaces;
using Models.Settings;
using Newtonsoft.Json;
using ViewModels.Globals;
using ViewModels.Messages;

namespace ViewModels.Handlers
{
    /// <summary>
    /// Loads the logged-in employee's settings from the server, saves them there and deletes them.
    /// The last settings read or saved are also kept on this machine, to work with when the server
    /// cannot give them.
    /// </summary>
    public class SettingsHandler : ISettingsHandler
    {
        private readonly IGlobalProperty _globalProperty;
        private readonly IDataContext _dataContext;
        private readonly IUserSettings _userSettings;
        /// <summary>
        /// Only the getter's lazy load takes this lock. Start and later calls to
        /// HandleSettingsAfterLogin load without it.
        /// </summary>
        private readonly object _loadLock = new object();
        private CommunicatorSetting _currentSettings;

        public SettingsHandler(IGlobalProperty globalProperty, IDataContext dataContext, IUserSettings userSettings)
        {
            _globalProperty = globalProperty;
            _dataContext = dataContext;
            _userSettings = userSettings;
        }

        /// <summary>The settings; read from the server on first use once the service is known.</summary>
        public CommunicatorSetting CurrentSettings
        {
            get
            {
                // The check runs once without the lock for the usual already-loaded case, and
                // again inside it because another reader may have loaded in the meantime. With
                // Service null the getter returns whatever is held, possibly null, and loads
                // nothing.
                if (_currentSettings == null && Service != null)
                    lock (_loadLock)
                        if (_currentSettings == null) HandleSettingsAfterLogin();
                return _currentSettings;
            }
            set
            {
                _currentSettings = value;
                // The data context gets the same object, so code reading the settings there sees
                // every replacement made here.
                _dataContext.CurrentSettings = value;
            }
        }

        public IWCFClient<ICommunicatorDataService, CommunicatorCallback> Service { get; set; }

        /// <summary>
        /// There is one key per employee: employee 12 gives "EmployeeSettings12". With no employee
        /// logged in, the key is "EmployeeSettings" alone.
        /// </summary>
        private string LocalCopyName => "EmployeeSettings" + _globalProperty.Employee?.ID;

        public void Start()
        {
            HandleSettingsAfterLogin();
        }

        /// <summary>Reads the settings from the server (else the local copy, else empty ones); true when the server gave them.</summary>
        public bool HandleSettingsAfterLogin()
        {
            SettingGroup group = null;
            try
            {
                // A null Service or a server exception both leave the group null; the exception is
                // logged, and the fallbacks below are used.
                group = Service?.Instance.LoadEmployeeSettings();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, nameof(HandleSettingsAfterLogin));
            }

            bool fromServer = group != null;
            if (fromServer) KeepLocalCopy(group);
            // The fallback order is server group, then local copy, then a new empty group, so
            // CurrentSettings is never left null here.
            CurrentSettings = new CommunicatorSetting(group ?? ReadLocalCopy() ?? SettingGroup.NewGroup(nameof(CommunicatorSetting)), _dataContext);
            Messenger.Default.Send(new SettingsHaveBeenLoadedMessage());
            return fromServer;
        }

        public void ListLoadedSettingsFromDB(SettingGroup group)
        {
            if (group == null) return;
            // Logs the whole group tree. A null group logs nothing.
            Logger.LogInfo($"Settings of employee {_globalProperty.Employee?.ID}:{Environment.NewLine}{Describe(group, "")}");
        }

        /// <summary>
        /// Each nested group is indented two more spaces, and each setting sits two spaces deeper
        /// than its group's name line.
        /// </summary>
        private static string Describe(SettingGroup group, string indent)
        {
            var text = indent + group.Name + Environment.NewLine;
            foreach (var setting in group.Settings) text += $"{indent}  {setting.Name} = {setting.Value}{Environment.NewLine}";
            foreach (var child in group.Groups) text += Describe(child, indent + "  ");
            return text;
        }

        public void SaveSettings()
        {
            var settings = _currentSettings;
            if (settings == null || Service == null) return;
            // The local copy is written before the server call, so it holds these settings even
            // when the server does not save them.
            KeepLocalCopy(settings.DTO);
            if (!Service.Instance.SaveSettings(settings.DTO))
                Logger.LogWarning("The server did not save the settings");
        }

        /// <summary>Deletes the stored settings; the employee starts again with empty ones in the same company.</summary>
        public void DeleteAllSettings()
        {
            // The company ID is read before the reset, so the new empty settings keep the same
            // company.
            var companyID = _currentSettings?.EmployeeSetting.CurrentCompanyID;
            if (Service != null && !Service.Instance.DeleteAllSettings())
                Logger.LogWarning("The server did not delete the settings");
            // The local copy is cleared whether or not the server deleted its settings, and also
            // when there is no Service.
            _userSettings.Set(LocalCopyName, null);
            _userSettings.Save();
            CurrentSettings = new CommunicatorSetting(SettingGroup.NewGroup(nameof(CommunicatorSetting)), _dataContext);
            CurrentSettings.EmployeeSetting.CurrentCompanyID = companyID;
        }

        private void KeepLocalCopy(SettingGroup group)
        {
            _userSettings.Set(LocalCopyName, JsonConvert.SerializeObject(group));
            _userSettings.Save();
        }

        private SettingGroup ReadLocalCopy()
        {
            var json = _userSettings.Get(LocalCopyName);
            // A missing or empty value gives null, so loading falls through to a new empty group.
            return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<SettingGroup>(json);
        }

        public void Dispose()
        {
            // Afterwards the getter no longer loads, and SaveSettings returns without doing
            // anything.
            Service = null;
        }
    }
}
