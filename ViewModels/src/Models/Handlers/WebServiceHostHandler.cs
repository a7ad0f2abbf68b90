using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Helpers;
using ViewModels.Globals;

namespace Models.Handlers
{
    /// <summary>
    /// The URL-call service: lets another program dial through this one with
    /// http://localhost:PORT/call?number=NUMBER (or .../NUMBER), while the employee's UrlCallService setting is on.
    /// Answers 200 when the call was placed, 400 for no valid number, 403 when the service is off, 500 when the call failed.
    /// </summary>
    public class WebServiceHostHandler
    {
        public const int DefaultPort = 8734;

        private readonly IGlobalProperty _globalProperty;
        private readonly IGlobalPhoneControl _globalPhoneControl;
        private HttpListener _listener;

        public WebServiceHostHandler(IGlobalProperty globalProperty, IGlobalPhoneControl globalPhoneControl)
        {
            _globalProperty = globalProperty;
            _globalPhoneControl = globalPhoneControl;
        }

        public int Port { get; set; } = DefaultPort;

        private bool IsEnabled => _globalProperty.CurrentContext?.CurrentSettings?.EmployeeSetting?.UrlCallService == true;

        /// <summary>Starts listening when the service is on and not yet listening; completes when the listener stops.</summary>
        public async Task StartHostAsync()
        {
            if (!IsEnabled)
                return;

            var listener = new HttpListener();
            // "localhost" binds loopback only and needs no URL reservation for a normal user.
            listener.Prefixes.Add($"http://localhost:{Port}/");
            if (Interlocked.CompareExchange(ref _listener, listener, null) != null)
                return;

            try
            {
                listener.Start();
                while (listener.IsListening)
                    Handle(await listener.GetContextAsync());
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"WebServiceHostHandler.StartHostAsync() port {Port}");
            }
            finally
            {
                listener.Close();
                _listener = null;
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                string number = _globalPhoneControl.TrimAndRemoveSpaces(GetNumber(context.Request));
                if (!IsEnabled)
                    response.StatusCode = (int)HttpStatusCode.Forbidden;
                else if (!_globalPhoneControl.IsNumberValid(number))
                    response.StatusCode = (int)HttpStatusCode.BadRequest;
                else
                    response.StatusCode = (int)(_globalPhoneControl.MakeCall(number) ? HttpStatusCode.OK : HttpStatusCode.InternalServerError);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "WebServiceHostHandler.Handle()");
                response.StatusCode = (int)HttpStatusCode.InternalServerError;
            }
            finally
            {
                response.Close();
            }
        }

        private static string GetNumber(HttpListenerRequest request)
        {
            // Read the raw query: QueryString would turn the '+' of "+4512345678" into a space.
            string number = request.Url.Query.TrimStart('?').Split('&')
                .Select(p => p.Split(new[] { '=' }, 2))
                .Where(p => p.Length == 2 && p[0].Equals("number", StringComparison.OrdinalIgnoreCase))
                .Select(p => Uri.UnescapeDataString(p[1]))
                .FirstOrDefault();
            if (string.IsNullOrWhiteSpace(number))
                number = Uri.UnescapeDataString(request.Url.AbsolutePath.Split('/').Last());
            return number;
        }
    }
}
