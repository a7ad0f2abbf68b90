// Stand-in for the busy-light device driver (a USB lamp on the desk): a plain stand-in that lets
// the code run. It works out the colour the lamp must show from the logged-in employee's phone and
// the busy-light colours of the settings (off unless the busy light is in use) and reports each
// change; no device is driven.
using System.Linq;
using System.Threading;
using Helpers;
using Models;
using ViewModels.Globals;

namespace ViewModels.Handlers
{
    public class BusyLightHandler : ILightHandler
    {
        private const int PollMilliseconds = 500;
        private readonly IGlobalProperty _globalProperty;
        private Timer _timer;

        public BusyLightHandler(IGlobalProperty globalProperty)
        {
            _globalProperty = globalProperty;
        }

        public event LightChanged LightChangedEvent;

        /// <summary>The colour the lamp shows now (ARGB hex), null when off.</summary>
        public string Color { get; private set; }

        public void Start()
        {
            if (_timer == null) _timer = new Timer(_ => Update(), null, 0, PollMilliseconds);
        }

        /// <summary>The state of the phone as the lamp shows it (a key of the busy-light colours).</summary>
        public static string LightState(IPhoneItem phone)
        {
            if (phone == null || !phone.IsRegistered) return "Offline";
            if (phone.Dnd) return "DND";
            var talks = phone.TalkItems;
            if (talks.Any())
                return phone.CallStatus == EnumCallStatus.Ringing || phone.CallStatus == EnumCallStatus.Alerting || phone.CallStatus == EnumCallStatus.Offering ? "Ringing" : "InCall";
            return phone.Pause ? "Pause" : "Available";
        }

        private void Update()
        {
            var settings = _globalProperty.CurrentContext?.CurrentSettings;
            if (settings == null) return;
            var state = LightState(_globalProperty.SelectedContact?.DefaultExtension);
            Show(settings.EmployeeSetting.UseBusyLight == true ? settings.EmployeeSetting.VisualSetting.GetBusyLightColor(state) : null);
        }

        private void Show(string color)
        {
            var old = Color;
            if (old == color) return;
            Color = color;
            Logger.LogInfo($"Busy light: {old ?? "off"} -> {color ?? "off"}");
            LightChangedEvent?.Invoke(old, color);
        }

        public void Dispose()
        {
            _timer?.Dispose();
            _timer = null;
            Show(null);
        }
    }
}
