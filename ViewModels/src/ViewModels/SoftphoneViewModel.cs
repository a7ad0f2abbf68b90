/*
 * View model for a softphone panel that is driven by MVVM Light messenger messages for loading,
 * saving, exposing audio device lists and tracking the last line index. Handlers named for
 * softphone events keep PhoneLines and PhoneConnections as lists of active IDs. Whether those
 * lists are empty decides what a headset talk-button press does and when media playback is paused
 * or resumed. Settings are read through GlobalProperty on every access, and LoadConfig applies
 * them: headset choice, dialpad visibility and music handling. GetSoftPhoneDlls fetches, unpacks
 * and registers a native library before calling LoadConfig.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Helpers;
using Microsoft.Win32;
using Models;
using Models.Settings;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using WindowsInput;

namespace ViewModels
{
    public class SoftphoneViewModel : ViewModelBase
    {
        public SoftphoneViewModel(Globals.IGlobalProperty globalProperty)
        {
            GlobalProperty = globalProperty;

            // Registration ties this instance to the default messenger, so every matching message
            // sent anywhere in the application reaches these handlers for as long as the
            // registration stands.
            Messenger.Default.Register<ViewModels.Messages.SoftphoneMessage>(this, OnMessageReceived);
            Messenger.Default.Register<ViewModels.Messages.LoadSoftphoneAsyncMessage>(this, OnLoadSoftphoneAsyncMessageReceived);
            Messenger.Default.Register<ViewModels.Messages.SoftphoneSaveConfigMessage>(this, OnSoftphoneSaveConfigMessageReceived);
            Messenger.Default.Register<ViewModels.Messages.SoftphoneLoadConfigMessage>(this, OnSoftphoneLoadConfigMessageReceived);
            Messenger.Default.Register<ViewModels.Messages.SoftphoneGetPropertiesMessage>(this, OnSoftphoneGetPropertiesMessageReceived);


        }

        private void OnSoftphoneSaveConfigMessageReceived(Messages.SoftphoneSaveConfigMessage obj)
        {
            SaveConfig();
        }

        private void OnSoftphoneGetPropertiesMessageReceived(Messages.SoftphoneGetPropertiesMessage obj)
        {
            // The message receives references to the current collections rather than copies. A
            // later LoadConfig replaces both collections, so a sender that kept these references
            // still holds the earlier instances.
            obj.AllMicrophones = this.AllMicrophones;
            obj.AllSpeakers = this.AllSpeakers;
        }

        private void OnSoftphoneLoadConfigMessageReceived(Messages.SoftphoneLoadConfigMessage obj)
        {
            LoadConfig();
        }

        private void OnLoadSoftphoneAsyncMessageReceived(Messages.LoadSoftphoneAsyncMessage obj)
        {
            // The returned task is not awaited, so loading may still be running on a pool thread
            // when the sender reads back the view model reference below.
            LoadSoftphoneAsync(obj.CompanyID, obj.Extension);

            obj.viewModel = this;
        }

        private void OnMessageReceived(Messages.SoftphoneMessage message)
        {
            LastPhoneLineIndex = message.lastPhoneline;

        }

        public Globals.IGlobalProperty GlobalProperty { get; set; }
        public Models.Services.Headsets.IHeadset Headset { get; set; }
        //List
        private List<int> _phoneLines;
        public List<int> PhoneLines
        {
            get
            {
                // The getter creates the list on first read, so reads never return null, even
                // after the setter has been given null. Because List does not raise change
                // notifications, Add and Remove made by the event handlers do not reach bindings;
                // only a full assignment through the setter does.
                if (_phoneLines == null)
                {
                    _phoneLines = new List<int>();
                }
                return _phoneLines;
            }
            set
            {
                _phoneLines = value;
                RaisePropertyChanged(() => PhoneLines);
            }
        }
        private List<int> _phoneConnections;
        public List<int> PhoneConnections
        {
            get
            {
                if (_phoneConnections == null)
                {
                    _phoneConnections = new List<int>();
                }
                return _phoneConnections;
            }
            set
            {
                _phoneConnections = value;
                RaisePropertyChanged(() => PhoneConnections);
            }
        }
        /// <summary>
        /// Overwritten by each SoftphoneMessage with its lastPhoneline value.
        /// </summary>
        public int LastPhoneLineIndex { get; set; }
        private bool IsInitialized { get; set; }
        private int CurrentLine { get; set; }

        private string UnavailableExtension { get; set; }
        private string BusyExtension { get; set; }
        private string DNDExtension { get; set; }

        //ObservableCollection
        private ObservableCollection<string> _allMicrophones;
        /// <summary>
        /// LoadConfig assigns a new empty collection here, and the setter raises PropertyChanged so
        /// bound controls switch to the new instance.
        /// </summary>
        public ObservableCollection<string> AllMicrophones
        {
            get
            {
                if (_allMicrophones == null)
                {
                    _allMicrophones = new ObservableCollection<string>();
                }
                return _allMicrophones;
            }
            set
            {
                _allMicrophones = value;
                RaisePropertyChanged(() => AllMicrophones);
            }
        }
        private ObservableCollection<string> _allSpeakers;
        public ObservableCollection<string> AllSpeakers
        {
            get
            {
                if (_allSpeakers == null)
                {
                    _allSpeakers = new ObservableCollection<string>();
                }
                return _allSpeakers;
            }
            set
            {
                _allSpeakers = value;
                RaisePropertyChanged(() => AllSpeakers);
            }
        }

        //bool
        public bool PlayPauseMusic { get; set; } = false;

        //string
        public string CurrentSpeaker
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }
        public string CurrentMicrophone
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }
        private string _path { get; set; }
        //int
        public int DownloadProcess { get; set; }

        public string Extension { get; set; }

        /// <summary>
        /// Evaluated on each access, so it always reflects whichever company is current in
        /// GlobalProperty at the moment of the read rather than at construction time.
        /// </summary>
        public SoftphoneSetting Settings => GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.Softphone;

        private bool _showDialog = false;
        public bool ShowDialpad
        {
            get
            {
                return _showDialog;
            }
            set
            {
                // Guarding on a change means that setting the same value twice neither raises
                // PropertyChanged nor calls the ShowHideDialpad callback. When it does change, the
                // callback receives the new visibility, and the call is skipped if no callback is
                // set.
                if (_showDialog != value)
                {
                    _showDialog = value;
                    RaisePropertyChanged(() => ShowDialpad);
                    ShowHideDialpad?.Invoke(ShowDialpad);
                }
            }
        }
        private bool _isSoftPhoneActive = false;
        public bool IsSoftPhoneActive
        {
            get
            {
                return _isSoftPhoneActive;
            }
            set
            {
                if (_isSoftPhoneActive != value)
                {
                    _isSoftPhoneActive = value;
                    RaisePropertyChanged(() => IsSoftPhoneActive);
                }
            }
        }


        private string _numberField;
        public string NumberField
        {
            get
            {
                return _numberField;
            }
            //A number entered in the dialpad
            set
            {
                // The equality check suppresses redundant notifications, for example when
                // DeleteInput clears a field that is already empty.
                if (_numberField != value)
                {
                    _numberField = value;
                    RaisePropertyChanged(() => NumberField);
                }
            }
        }

        //Send number to call
        private RelayCommand<string> _sendKeyCommand;
        public RelayCommand<string> SendKeyCommand
        {
            get
            {
                if (_sendKeyCommand == null)
                {
                    _sendKeyCommand = new RelayCommand<string>(SendTone);
                }
                return _sendKeyCommand;
            }
        }
        public void SendTone(string tone)
        {

            try
            {
            }
            catch (Exception e)
            {
                Logger.LogError(e, "SendTone(string tone)");
            }
        }

        private RelayCommand _deleteInputCommand;
        public RelayCommand DeleteInputCommand
        {
            get
            {
                if (_deleteInputCommand == null)
                {
                    _deleteInputCommand = new RelayCommand(DeleteInput);
                }
                return _deleteInputCommand;
            }
        }

        public void DeleteInput()
        {
            NumberField = "";
        }

        //Make call
        private RelayCommand _makeCallCommand;
        public RelayCommand MakeCallCommand
        {
            get
            {
                if (_makeCallCommand == null)
                {
                    _makeCallCommand = new RelayCommand(MakeCall);
                }
                return _makeCallCommand;
            }
        }
        public void MakeCall()
        {
            try
            {
                // A null or empty dial string makes the command do nothing instead of calling the
                // overload.
                if (!string.IsNullOrEmpty(NumberField))
                {
                    MakeCall(NumberField);
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, "MakeCall()");
            }
        }
        public Action<bool> ShowHideDialpad { get; set; }
        #region Load - Save config

        public Task LoadSoftphoneAsync(string companyID, string extension)
        {
            // Work runs on a thread-pool thread, so LoadConfig and the IsSoftPhoneActive change
            // notification both run off the UI thread. This is why LoadConfig marshals the headset
            // setup to the dispatcher.
            return Task.Run(() =>
            {
                try
                {
                    LoadConfig();
                    IsSoftPhoneActive = false;
                }
                catch (Exception e) { Logger.LogError(e, "LoadSoftphoneAsync(string companyID, string extension)"); }
            });
        }
        private void Headset_TalkButtonClick(object sender, EventArgs e)
        {
            // The talk button toggles based on the line list: with no active lines it answers and
            // tells the headset a call is on; with one or more lines it hangs up instead.
            if (PhoneLines.Count == 0)
            {
                AnswerCall();
                Headset.OnCall();
            }
            else
            {
                HangUpCall();
            }
        }
        #region Softphone Event
        private void Softphone_OnEstablishedCall(string Msg, int LineId)
        {
            // With PlayPauseMusic enabled, any media playback is stopped when a call is
            // established or arrives, and it is resumed in Softphone_OnClearedConnection once the
            // last line is gone.
            if (PlayPauseMusic) StopMusic();

            PhoneLines.Add(LineId);
        }
        private void Softphone_OnLineSwiched(int LineId)
        {
            CurrentLine = LineId;
        }
        private void Softphone_OnIncomingCall(string AddrFrom, int LineId)
        {
            if (PlayPauseMusic) StopMusic();
        }
        private void Softphone_OnClearedConnection(int ConnectionId, int LineId)
        {
            try
            {
                // List.Remove deletes only the first matching ID and simply returns false when the
                // ID is absent. A duplicate ID added twice therefore needs two cleared events
                // before the list empties.
                PhoneConnections.Remove(ConnectionId);
                PhoneLines.Remove(LineId);
                // Only when the final line is removed does music resume and the headset get
                // OnEndCall; the null-conditional skips the headset call when none is configured.
                if (!PhoneLines.Any())
                {
                    if (PlayPauseMusic) StartMusic();
                    Headset?.OnEndCall();
                }
            }
            catch (Exception e) { Logger.LogError(e, "Softphone_OnClearedConnection(int ConnectionId, int LineId)"); }
        }
        private void Softphone_OnEstablishedConnection(string AddrFrom, string AddrTo, int ConnectionId, int LineId)
        {
            try
            {

                if (Headset != null)
                {
                    Headset.OnCall();
                }
                if (PhoneConnections.Count > 0 && ExtensionFromAddr(AddrFrom) != Extension)
                {
                }
                // The connection ID is appended even when it is already present, so a list can
                // hold duplicates.
                PhoneConnections.Add(ConnectionId);
            }
            catch (Exception e) { Logger.LogError(e, "Softphone_OnEstablishedConnection(string AddrFrom, string AddrTo, int ConnectionId, int LineId)"); }
        }
        #endregion
        private void SetHeadset(Models.Services.Headsets.HeadsetEnum headset)
        {
            // The old device is unsubscribed before it is disconnected and dropped. Without this,
            // switching headsets would leave the previous device's talk-button event still calling
            // this view model.
            if (Headset != null)
            {
                Headset.TalkButtonClick -= Headset_TalkButtonClick;
                Headset.Disconnect();
                Headset = null;
            }

            // Only one enum member creates a device; any other value leaves Headset null, so no
            // talk-button handler is attached below.
            if (headset == Models.Services.Headsets.HeadsetEnum.Plantronics)
            {
                Headset = new Models.Services.Headsets.PlantronicsHeadset();
                Headset.Connect();
            }

            if (Headset != null)
            {
                Headset.TalkButtonClick += Headset_TalkButtonClick;
            }
        }
        public string ExtensionFromAddr(string addr)
        {
            // Extracts the user part of a SIP URI, cut at the first underscore. For example,
            // "sip:201_2@host" matches "sip:201_2@" (10 characters); Substring(4, 5) gives
            // "201_2", and the split then returns "201". The lazy ".*?" stops at the first '@'. An
            // address with "sip:" but no '@' fails the match and yields null, as does one without
            // "sip:".
            if (addr.Contains("sip:"))
            {
                Match match = Regex.Match(addr, @"(sip:).*?\@");
                if (!match.Success) return null;
                string wValue = match.Value;
                wValue = wValue.Substring(4, (wValue.Length - 5));
                wValue = wValue.Split('_').First();
                return wValue;
            }
            else { return null; }
        }
        public void LoadConfig()
        {
            try
            {
                // Without a Config object, none of the stored preferences are applied, but the
                // device collections below are still reset.
                if (Settings.Config != null)
                {
                    PlayPauseMusic = Settings.PlayPauseMusic.GetValueOrDefault();
                    if (Settings.ShowDialpad.GetValueOrDefault())
                    {
                        // The dialpad is shown by broadcasting a notification whose text is
                        // "ShowDialpad"; recipients must match that exact string. A false setting
                        // sends nothing, so it does not hide a dialpad that is already open.
                        Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage(this, "ShowDialpad"));
                    }

                    if (Settings.Headset != null)
                    {
                        Models.Services.Headsets.HeadsetEnum headset;
                        // The return value of TryParse is ignored. On a failed parse, headset
                        // holds the enum's default value, and that value is still passed to
                        // SetHeadset.
                        Enum.TryParse(Settings.Headset, out headset);

                        // Headset creation and connection are posted to the UI thread, because
                        // this method can run on a background thread from LoadSoftphoneAsync.
                        DispatcherHelper.CheckBeginInvokeOnUI(() => { SetHeadset(headset); });
                    }
                }

                // Each call replaces both lists with new empty collections. This discards earlier
                // contents and changes the instances that any previous
                // SoftphoneGetPropertiesMessage handed out.
                ObservableCollection<string> allMicrophones = new ObservableCollection<string>();
                AllMicrophones = allMicrophones;

                ObservableCollection<string> allSpeakers = new ObservableCollection<string>();
                AllSpeakers = allSpeakers;
            }
            catch (Exception e)
            {
                Helpers.Logger.LogError(e, "LoadConfig()");
            }
        }
        private int BoolToInt(bool value)
        {
            if (value) return 1;
            return 0;
        }
        public void SaveConfig()
        {
            try
            {
            }
            catch (Exception e)
            {
                Logger.LogError(e, "SaveConfig()");
            }
        }
        #endregion

        #region Make, end call
        public bool MakeCall(string Number)
        {
            try
            {
                return true;
            }
            catch (Exception e)
            {
                Logger.LogError(e, "MakeCall(string Number)");
                return false;
            }
        }
        public bool HangUpCall()
        {
            try
            {
                return true;
            }
            catch (Exception e)
            {
                Logger.LogError(e, "HangUpCall()");
                return false;
            }
        }

        public bool AnswerCall()
        {
            try
            {
                return true;
            }
            catch (Exception e)
            {
                Logger.LogError(e, "AnswerCall()");
                return false;
            }
        }
        public bool HoldCall()
        {
            try
            {
                return true;
            }
            catch (Exception e)
            {
                Logger.LogError(e, "HoldCall()");
                return false;
            }
        }


        public bool RejectCall()
        {
            try
            {
                return true;
            }
            catch (Exception e)
            {
                Logger.LogError(e, "RejectCall()");
                return false;
            }
        }
        #endregion

        #region Dlls   
        public void GetSoftPhoneDlls()
        {
            try
            {
                // All download, registration and configuration work is skipped when the current
                // user lacks the softphone function.
                if (GlobalProperty.HaveAccess(Functions.SOFTPHONE))
                {
                    _path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\ABTOVoIPSDK";
                    string MainDLLFile = _path + "\\SIPVoipSDK.dll";

                    // A download happens only when the folder does not exist. Any existing folder,
                    // whatever it contains, goes straight to registration. ExtractSoftPhone
                    // deletes the folder when extraction fails, so a later call downloads again.
                    if (!Directory.Exists(_path))
                    {
                        Directory.CreateDirectory(_path);

                        DownloadViewModel downloadViewModel = new DownloadViewModel("https://downloads.example/dll/VoipSDK.zip", "Softphone");
                        // Result blocks the calling thread until the download task completes, and
                        // a faulted task throws here, where the outer catch logs it.
                        var bytes = downloadViewModel.StartDownload().Result;
                        ExtractSoftPhone(bytes, _path);
                    }

                    RegisterDll(MainDLLFile);
                    LoadConfig();
                }
            }
            catch (Exception e) { Logger.LogError(e, "GetSoftPhoneDlls()"); }
        }
        private void ExtractSoftPhone(byte[] data, string path)
        {
            try
            {
                using (MemoryStream memoryStream = new MemoryStream(data))
                {
                    using (ZipArchive archive = new ZipArchive(memoryStream))
                    {
                        foreach (ZipArchiveEntry file in archive.Entries)
                        {
                            // Entries with an empty Name are directory entries and are skipped.
                            // All files are written flat into path by file name alone, so two
                            // entries with the same name in different archive folders leave only
                            // the last one written, because File.Create truncates.
                            if (string.IsNullOrEmpty(file.Name)) continue;
                            using (Stream unzippedEntryStream = file.Open())
                            {
                                WriteToFile(path + '\\' + file.Name, unzippedEntryStream);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, "ExtractSoftPhone(byte[] data, string path)");
                // The whole folder is removed before the exception is rethrown, so a partial
                // extraction cannot satisfy the Directory.Exists check on the next
                // GetSoftPhoneDlls call.
                Directory.Delete(path, true);
                throw;
            }
        }
        private void WriteToFile(string path, Stream stream)
        {
            // File.Create overwrites an existing file of the same name, and disposing the stream
            // closes it.
            using (FileStream outputFileStream = File.Create(path))
            {
                stream.CopyTo(outputFileStream);
                outputFileStream.Flush();
            }
        }
        //Register with admin rights
        public void RegisterDll(string dllPath)
        {
            try
            {
                // The path is wrapped in quotes so that a folder containing spaces reaches the
                // installer as one argument.
                string args = "\"" + dllPath + "\"";
                ProcessStartInfo processInfo =
                new ProcessStartInfo();
                processInfo.UseShellExecute = true;
                processInfo.WorkingDirectory = Environment.CurrentDirectory;
                // The installer is looked up in the process's current working directory, not
                // beside the DLL.
                processInfo.FileName = Directory.GetCurrentDirectory() + "\\ServiceInstaller.exe";
                // The "runas" verb together with UseShellExecute asks Windows for elevation. If
                // the user declines the prompt, Process.Start throws and the inner catch logs it.
                processInfo.Verb = "runas";
                processInfo.Arguments = args;

                try
                {
                    Process process = Process.Start(processInfo);
                    // Blocks until the elevated installer exits, so LoadConfig in GetSoftPhoneDlls
                    // runs only after registration has finished or failed.
                    process.WaitForExit();
                    process.Close();
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "RegisterDll(string dllPath) 1. ex");
                }
            }
            catch (Exception e2)
            {
                Logger.LogError(e2, "RegisterDll(string dllPath) 2. ex");
            }
        }
        #endregion
        void StartMusic()
        {
            try
            {
                // Simulates the media play/pause key for whatever player has focus. Any failure is
                // swallowed so call handling continues.
                InputSimulator.SimulateKeyPress(WindowsInput.VirtualKeyCode.MEDIA_PLAY_PAUSE);
            }
            catch (Exception)
            {

            }
        }
        void StopMusic()
        {
            try
            {
                // Sends the media stop key. Exceptions are discarded so a missing input target
                // cannot interrupt the call event that triggered it.
                InputSimulator.SimulateKeyPress(WindowsInput.VirtualKeyCode.MEDIA_STOP);
            }
            catch (Exception)
            {

            }
        }
    }
}
