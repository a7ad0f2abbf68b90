/*
 * The screen saver is polled through user32 every two seconds, and each change applies or lifts
 * the employee's phone action through SystemEventHandler.ApplyPhoneAction. _action keeps what was
 * turned on, so stopping lifts that same action even if the setting changed meanwhile.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Helpers;
using ViewModels.Globals;

namespace Models.Handlers
{
    /// <summary>
    /// Windows raises no event for the screen saver, so this polls it and applies the employee's
    /// OnScreenSaver action (DND or pause) while it runs, lifting it again when it stops.
    /// </summary>
    public class ScreenSaverHandler
    {
        private const uint SPI_GETSCREENSAVERRUNNING = 0x0072;
        private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(2);

        private readonly IGlobalPhoneControl _globalPhoneControl;
        private readonly IGlobalProperty _globalProperty;
        private readonly Timer _timer;
        private bool _running;
        private EnumPhoneActions _action;

        public ScreenSaverHandler(IGlobalPhoneControl globalPhoneControl, IGlobalProperty globalProperty)
        {
            _globalPhoneControl = globalPhoneControl;
            _globalProperty = globalProperty;
            // The timer has a due time of two seconds and an infinite period, so it fires once;
            // Poll rearms it, and polls therefore never overlap.
            _timer = new Timer(_ => Poll(), null, PollInterval, Timeout.InfiniteTimeSpan);
        }

        private void Poll()
        {
            try
            {
                bool running = false;
                // Acts only when the query succeeds and the state differs from the last one seen;
                // a failed call leaves running false and is ignored.
                if (SystemParametersInfo(SPI_GETSCREENSAVERRUNNING, 0, ref running, 0) && running != _running)
                {
                    _running = running;
                    // On start this uses the configured action, or None when any link of the
                    // settings chain is null; on stop it uses the action stored at start.
                    var action = running
                        ? _globalProperty.CurrentContext?.CurrentSettings?.EmployeeSetting?.OnScreenSaver ?? EnumPhoneActions.None
                        : _action;
                    // Stores the action when it is turned on and None after it is lifted, so a
                    // later stop with None does nothing.
                    _action = SystemEventHandler.ApplyPhoneAction(_globalPhoneControl, action, running);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "ScreenSaverHandler.Poll()");
            }
            finally
            {
                // Rearming sits in finally so that a poll that throws still schedules the next
                // one.
                _timer.Change(PollInterval, Timeout.InfiniteTimeSpan);
            }
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref bool pvParam, uint fWinIni);
    }
}
