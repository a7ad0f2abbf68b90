/*
 * Controls a device over plain HTTP GET requests. Each command becomes a path under /command.htm,
 * mostly key presses such as key=CANCEL. CallSnomCommand sends it after first pinging the host and
 * returns true only for a 200 or 302 response. Multi-step commands chain several requests and
 * pause between them with Delay, which blocks the calling thread. Every method is synchronous, and
 * failures inside CallSnomCommand come back as false.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Threading;
using Helpers;
using GalaSoft.MvvmLight.Messaging;
using ViewModels.Messages;
using ViewModels.Globals;
using System.Net.NetworkInformation;
using ViewModels.Handlers;

namespace Communicator.Commands
{
    public class SnomCommandCenter : IPhoneCommandCenter
    {
        /// <summary>
        /// A single client is shared by all requests; it is configured once in the constructor.
        /// </summary>
        HttpClient _httpClient;

        public SnomCommandCenter()
        {
            var handler = new HttpClientHandler()
            {
                Credentials = new NetworkCredential("<PHONE_USERNAME>", "<PHONE_PASSWORD>"),
                AllowAutoRedirect = false
            };
            _httpClient = new HttpClient(handler);
            // A request that takes longer than two seconds ends in a cancellation, which
            // CallSnomCommand turns into a quiet false.
            _httpClient.Timeout = TimeSpan.FromSeconds(2);
        }

        public bool MakeCall(string ipAddress, string number)
        {
            // The number is appended to the query exactly as it was given.
            return CallSnomCommand(ipAddress, "/command.htm?number=" + number);
        }
        public bool HangUpCall(string ipAddress)
        {           
            if (CallSnomCommand(ipAddress, "/command.htm?key=CANCEL"))
            {
                return true;
            }           
            return false;
        }

        public bool AnswerCall(string ipAddress, bool headset)
        {
            if (headset)
            {
                return CallSnomCommand(ipAddress, "/command.htm?key=HEADSET");
            }
            else
            {
                return CallSnomCommand(ipAddress, "/command.htm?key=OFFHOOK");
            }
        }

        public bool StartAttendedTransferV2(string ipAddress, string number)
        {
            // Hold is sent first, and nothing else is sent if it fails. Each digit is then sent as
            // its own key press with a 600 ms pause, and only the final ENTER decides the result.
            if(CallSnomCommand(ipAddress, "/command.htm?key=F_HOLD"))
            {
                Delay(600);
                foreach(char digit in number.ToCharArray())
                {
                    CallSnomCommand(ipAddress, "/command.htm?key=" + digit.ToString());
                    Delay(600);
                }
                return CallSnomCommand(ipAddress, "/command.htm?key=ENTER");
            }
            return false;
        }

        public bool StartAttendedTransfer(string ipAddress, string number)
        {
            // This sends the same dial request as MakeCall.
            return CallSnomCommand(ipAddress, "/command.htm?number=" + number);            
        }
        public bool CompleteAttendedTransfer(string ipAddress)
        {
            if (CallSnomCommand(ipAddress, "/command.htm?key=TRANSFER"))
            {
                // The short pause gives the TRANSFER press time to take effect before ENTER
                // confirms it.
                Delay(200);
                return CallSnomCommand(ipAddress, "/command.htm?key=ENTER");
            }
            return false;
        }
        public bool CancelAttendedTransfer(string ipAddress)
        {
            if (CallSnomCommand(ipAddress, "/command.htm?key=CANCEL"))
            {
                Delay(200);
                // CANCEL ends the consultation leg, then F_HOLD is pressed; F_HOLD is sent only if
                // CANCEL succeeded.
                return CallSnomCommand(ipAddress, "/command.htm?key=F_HOLD");
            }
            return false;
        }
        public bool TransferCall(string ipAddress, string number)
        {
            // For example, the number "12" sends TRANSFER, waits 600 ms, sends 1, waits, sends 2,
            // waits, then sends ENTER, so about 1.8 s of blocking waits. The results of the digit
            // presses are ignored.
            if (CallSnomCommand(ipAddress, "/command.htm?key=TRANSFER"))
            {
                Delay(600);
                foreach (char digit in number.ToCharArray())
                {
                    CallSnomCommand(ipAddress, "/command.htm?key=" + digit.ToString());
                    Delay(600);
                }
                return CallSnomCommand(ipAddress, "/command.htm?key=ENTER");
            }
            return false;
        }
        public bool GetCallBack(string ipAddress)
        {
            // A whole key sequence goes in one request, and the device interprets it.
            return CallSnomCommand(ipAddress, "/command.htm?key=CANCEL,250,1000;F_HOLD,250,1000");       
        }
        public bool HoldCall(string ipAddress)
        {          
            return CallSnomCommand(ipAddress, "/command.htm?key=F_HOLD");
        }
        public bool RejectCall(string ipAddress)
        {
            // Rejecting sends the same CANCEL request as hanging up.
            return HangUpCall(ipAddress);
        }
        public bool CheckConnection(string ipAdress)
        {
            // An empty command requests the root page, so true means the host answered both the
            // ping and HTTP with 200 or 302.
            return CallSnomCommand(ipAdress, "");
        }
        public bool AttendedTransfer(string ipAdress)
        {
            return CallSnomCommand(ipAdress, "/command.htm?key=TRANSFER,50,1000;ENTER,50,1000");
        }

        private bool CallSnomCommand(string IPaddress, string command)
        {
            try
            {
                // An empty address, or one shorter than four characters after trimming, fails
                // without any network traffic.
                if (string.IsNullOrEmpty(IPaddress)) return false;
                if (IPaddress.Trim().Length < 4) return false;

                try
                {
                    System.Net.NetworkInformation.Ping pingSender = new System.Net.NetworkInformation.Ping();
                    // Only the part before the first ':' is pinged, so a port suffix is dropped. A
                    // ping that does not succeed returns false before any HTTP request is made.
                    var status = pingSender.Send(IPaddress.Contains(":") ? IPaddress.Substring(0, IPaddress.IndexOf(":")) : IPaddress).Status;

                    if (status != IPStatus.Success)
                    {
                        return false;
                    }

                }
                catch (Exception ex)
                {
                    Helpers.Logger.LogError(ex, "Tried to ping ip:" + IPaddress);
                    return false;
                }

                if (IPaddress.Contains(":"))
                {
                    IPaddress = IPaddress.Substring(0, IPaddress.IndexOf(":"));
                }
                DateTime now = DateTime.Now;

                string uri = "http://" + IPaddress.Trim() + command;
                using (HttpRequestMessage request = new HttpRequestMessage())
                {
                  
                    request.RequestUri = new Uri(uri);
                    request.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("text/html"));

                    // SendAsync runs on the thread pool while this thread blocks on Wait. A
                    // failure surfaces wrapped in an AggregateException, which is why the catch
                    // block inspects InnerException.
                    var task = Task.Run(() => _httpClient.SendAsync(request));
                    task.Wait();
                    var response = task.Result;

                    // Only OK and Found count as success; any other status returns false.
                    switch (response.StatusCode)
                    {
                        // Redirect (302)
                        case HttpStatusCode.Found:
                            return true;
                        case HttpStatusCode.OK:
                            return true;
                        default:
                            return false;
                    }
                }
            }
            catch (Exception ex)
            {
                if(ex.InnerException != null)
                {
                    try
                    {
                        // A timeout or cancellation returns false without logging; every other
                        // failure is logged with the address and command before returning false.
                        var canceled = ex.InnerException as TaskCanceledException;
                        if (canceled != null)
                        {
                            if (canceled.Task != null && canceled.Task.Status == TaskStatus.Canceled)
                                return false;
                        }
                       
                    }
                    catch(Exception inner)
                    {
                        Logger.LogError(inner, "CallSnomCommand - inner");
                    }
                }
               

               
                Helpers.Logger.LogError(ex, "IPaddress: " + IPaddress + " - command: " + command);
                return false;
            }
        }

        /// <summary>
        /// This blocks the calling thread for the given number of milliseconds.
        /// </summary>
        void Delay(int millisecondsDelay)
        {
            Task.Run(async () =>
            {
                await Task.Delay(millisecondsDelay);
            }).Wait();

        }
    }
}
