/*
 * Checks that a logger writing to the log sink posts its events as a JSON array to the configured
 * URL. A free port is found by binding a TcpListener to port 0 and stopping it, after which an
 * HttpListener takes that port. The listener answers the first request with 200 and returns its
 * method and body for the assertions. The test waits for that request, up to ten seconds, only
 * after disposing the logger.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Serilog;
using Serilog.Sinks.ZalmenixLog;
using Xunit;

namespace Communicator.Tests.Logging
{
    // The application's log sink (Serilog.Sinks.ZalmenixLog, configured by Communicator) posts its events to the log service.
    public class ZalmenixLogSinkTests
    {
        [Fact]
        public void LoggedEventsArePostedAsJsonArrayToTheLogServiceUrl()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            // The probe is stopped so the HttpListener can bind the same port.
            probe.Stop();
            string url = $"http://127.0.0.1:{port}/log/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                Task<string> received = listener.GetContextAsync().ContinueWith(t =>
                {
                    string body = new StreamReader(t.Result.Request.InputStream).ReadToEnd();
                    t.Result.Response.StatusCode = 200;
                    t.Result.Response.Close();
                    return t.Result.Request.HttpMethod + " " + body;
                });

                var logger = new LoggerConfiguration()
                    .WriteTo.ZalmenixLogSink(new ZalmenixLogSinkOptions { HttpClient = new HttpClient(), LogServiceUrl = url })
                    .CreateLogger();
                logger.Warning("Call to {Number} failed", "1234");
                logger.Dispose();

                Assert.True(received.Wait(10000));
                Assert.StartsWith("POST ", received.Result);
                // Cuts off the five characters of the POST prefix; the array must hold one event
                // whose template stays unrendered and whose Number property holds the logged
                // value.
                var logEvent = (JObject)Assert.Single(JArray.Parse(received.Result.Substring(5)));
                Assert.Equal("Warning", (string)logEvent["Level"]);
                Assert.Equal("Call to {Number} failed", (string)logEvent["MessageTemplate"]);
                Assert.Equal("1234", (string)logEvent["Properties"]["Number"]);
            }
        }
    }
}
