/*
 * Listens to Windows session switches from construction on. Lock is paired with unlock, and logoff
 * or disconnect with logon or connect. Each pair keeps its own remembered action, so a return
 * lifts only what its own event turned on. ApplyPhoneAction is also used by ScreenSaverHandler for
 * the screen saver.
 */
using System;
using Helpers;
using Microsoft.Win32;
using ViewModels.Globals;

namespace Models.Handlers
{
    /// <summary>
    /// Applies the employee's phone action (DND or pause on the default extension) when Windows is locked
    /// (OnWinLock) or the (terminal) session is logged off or disconnected (OnWinLoggOff), and lifts it again on return.
    /// </summary>
    public class SystemEventHandler
    {
        private readonly IGlobalPhoneControl _globalPhoneControl;
        private readonly IDataContext _dataContext;
        private EnumPhoneActions _lockAction, _logOffAction;

        public SystemEventHandler(IGlobalPhoneControl globalPhoneControl, IDataContext dataContext)
        {
            _globalPhoneControl = globalPhoneControl;
            _dataContext = dataContext;
            SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
        }

        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            try
            {
                // The setting is read at switch time; when it is null, applying is skipped, but
                // lifting still runs on the stored action.
                var setting = _dataContext.CurrentSettings?.EmployeeSetting;
                switch (e.Reason)
                {
                    case SessionSwitchReason.SessionLock:
                        if (setting != null) _lockAction = ApplyPhoneAction(_globalPhoneControl, setting.OnWinLock, true);
                        break;
                    case SessionSwitchReason.SessionUnlock:
                        // Example: DND stored at lock turns DND off here and stores None, so a
                        // second unlock does nothing.
                        _lockAction = ApplyPhoneAction(_globalPhoneControl, _lockAction, false);
                        break;
                    case SessionSwitchReason.SessionLogoff:
                    // All three "leaving" reasons share one stored action; likewise all three
                    // "returning" reasons below lift it.
                    case SessionSwitchReason.RemoteDisconnect:
                    case SessionSwitchReason.ConsoleDisconnect:
                        if (setting != null) _logOffAction = ApplyPhoneAction(_globalPhoneControl, setting.OnWinLoggOff, true);
                        break;
                    case SessionSwitchReason.SessionLogon:
                    case SessionSwitchReason.RemoteConnect:
                    case SessionSwitchReason.ConsoleConnect:
                        _logOffAction = ApplyPhoneAction(_globalPhoneControl, _logOffAction, false);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed, so a failing phone call does not escape the event handler.
                Logger.LogError(ex, $"SystemEventHandler {e.Reason}");
            }
        }

        /// <summary>Turns DND or pause on or off; returns the action now in force (None after turning off).</summary>
        internal static EnumPhoneActions ApplyPhoneAction(IGlobalPhoneControl globalPhoneControl, EnumPhoneActions action, bool on)
        {
            // Any other action, None included, changes nothing on the phone.
            switch (action)
            {
                case EnumPhoneActions.DND:
                    globalPhoneControl.SetDndOnDefaultExtension(on);
                    break;
                case EnumPhoneActions.Pause:
                    globalPhoneControl.SetPauseOnDefaultExtension(on);
                    break;
            }
            // Example: (Pause, true) returns Pause; (Pause, false) returns None; (None, true)
            // returns None as well.
            return on ? action : EnumPhoneActions.None;
        }
    }
}
