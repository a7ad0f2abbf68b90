/*
 * Runs an HttpListener on a free loopback port and serves requests on a background loop until
 * disposed. For each request the loop reads the whole body, records path, body and Authorization
 * header in Requests, then answers with the status and JSON that Respond returns for that path and
 * body. Tests replace Respond before making calls; until then every request gets 404 with an empty
 * object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Communicator.Tests.Wcf;

namespace Communicator.Tests.Auth
{
    /// <summary>
    /// A tiny identity server on 127.0.0.1 for the Authentication tests: answers each request with
    /// Respond(path, body) and records the requests.
    /// </summary>
    public sealed class IdentityTestServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public IdentityTestServer()
        {
            BaseUrl = $"http://127.0.0.1:{Communicator.Tests.StandIns.HttpStandInProcess.FreePort()}";
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            // Serve runs without being awaited and keeps going while the listener is listening.
            Task.Run(Serve);
        }

        public string BaseUrl { get; }
        public Func<string, string, (int Status, string Json)> Respond { get; set; } = (path, body) => (404, "{}");
        public List<(string Path, string Body, string Authorization)> Requests { get; } = new List<(string, string, string)>();

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // After Dispose closes the listener, GetContextAsync throws and the loop returns,
                // which ends the background task quietly.
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                // The lock guards the list because the loop runs on a pool thread while the test
                // thread reads it.
                lock (Requests) Requests.Add((context.Request.Url.AbsolutePath, body, context.Request.Headers["Authorization"]));
                var (status, json) = Respond(context.Request.Url.AbsolutePath, body);
                byte[] bytes = Encoding.UTF8.GetBytes(json);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose() => listener.Close();
    }
}
