using System;

namespace Models.Services.Headsets
{
    public enum HeadsetEnum
    {
        None,
        Plantronics
    }

    /// <summary>A headset the softphone drives: its call light follows the calls, its talk button answers or hangs up.</summary>
    public interface IHeadset
    {
        event Action<object, EventArgs> TalkButtonClick;
        void Connect();
        void Disconnect();
        void OnCall();
        void OnEndCall();
    }
}

namespace Models.Services.Headsets
{
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// A Plantronics (Poly) headset driven through the vendor's hub service on this machine (its REST interface
    /// on loopback): the call light follows OnCall/OnEndCall, and a press of the talk button raises TalkButtonClick.
    /// </summary>
    public class PlantronicsHeadset : IHeadset
    {
        private const string PluginName = "Communicator";
        private readonly HttpClient _client;
        private CancellationTokenSource _polling;
        private int _callId;

        public PlantronicsHeadset() : this("http://127.0.0.1:32017/Spokes/")
        {
        }

        public PlantronicsHeadset(string hubAddress)
        {
            _client = new HttpClient { BaseAddress = new Uri(hubAddress), Timeout = TimeSpan.FromSeconds(5) };
        }

        public event Action<object, EventArgs> TalkButtonClick;

        public void Connect()
        {
            _polling = new CancellationTokenSource();
            var token = _polling.Token;
            Task.Run(async () =>
            {
                await Send("SessionManager/Register?name=" + PluginName);
                while (!token.IsCancellationRequested)
                {
                    string events = await Send("CallServices/CallEvents?name=" + PluginName);
                    if (events != null && (events.Contains("AcceptCall") || events.Contains("TerminateCall")))
                        TalkButtonClick?.Invoke(this, EventArgs.Empty);
                    await Task.Delay(300);
                }
            }, token);
        }

        public void Disconnect()
        {
            _polling?.Cancel();
            _ = Send("SessionManager/UnRegister?name=" + PluginName);
        }

        public void OnCall()
        {
            _callId++;
            _ = Send($"CallServices/OutgoingCall?name={PluginName}&callID={{\"Id\":{_callId}}}&contact={{\"Name\":\"\"}}");
        }

        public void OnEndCall()
        {
            _ = Send($"CallServices/TerminateCall?name={PluginName}&callID={{\"Id\":{_callId}}}");
        }

        // The hub may be absent (no headset software installed): then nothing happens.
        private async Task<string> Send(string path)
        {
            try { return await _client.GetStringAsync(path); }
            catch (Exception) { return null; }
        }
    }
}
