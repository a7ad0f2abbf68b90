/*
 * Checks one round trip of HttpCommunicator.SendAsync against a local HttpListener. A background
 * task serves exactly one request, records its method, X-Caller header and body, and answers 201
 * with a small JSON object. The test then compares both the recorded request and the returned
 * status and body.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using BackendService.Contracts.Enums.RunProgramSettings;
using Models.Interfaces;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Communicator.Tests.Models
{
    public class HttpCommunicatorTests
    {
        [Fact]
        public async Task AWebRequestSendsMethodHeaderAndBodyAndReadsTheJsonAnswer()
        {
            // Binding port 0 lets the operating system pick a free loopback port, which is read
            // back from LocalEndpoint. The TcpListener is then stopped so HttpListener can take
            // that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (var server = new HttpListener())
            {
                server.Prefixes.Add($"http://127.0.0.1:{port}/");
                server.Start();
                var received = Task.Run(() =>
                {
                    var context = server.GetContext();
                    // The expected string has a single space before 201, although " 201" is sent.
                    // The test therefore relies on the leading space of the header value not
                    // reaching Headers["X-Caller"].
                    var request = $"{context.Request.HttpMethod} {context.Request.Headers["X-Caller"]} {new StreamReader(context.Request.InputStream).ReadToEnd()}";
                    var answer = Encoding.UTF8.GetBytes("{\"ok\":true}");
                    context.Response.StatusCode = 201;
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                    return request;
                });

                // SendAsync returns the status code together with the body deserialized to the
                // requested type, here a JObject.
                var result = await new HttpCommunicator().SendAsync<JObject>(WebRequestMethodType.Post, $"http://127.0.0.1:{port}/call",
                    new Dictionary<string, string> { ["X-Caller"] = " 201" }, "{\"number\":\"201\"}");

                Assert.Equal("POST 201 {\"number\":\"201\"}", await received);
                // A non-200 success code comes through as is: 201 maps to HttpStatusCode.Created.
                Assert.Equal(HttpStatusCode.Created, result.StatusCode);
                Assert.True(result.Result.Value<bool>("ok"));
            }
        }
    }
}
