/*
 * Starts the HTTP stand-in (stubs/HttpStandIn, a .NET 10 program) as a child process on a free
 * loopback port, waits until it listens, and ends it on Dispose. Shared by every test that needs it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Communicator.Tests.StandIns
{
    public sealed class HttpStandInProcess : IDisposable
    {
        private readonly Process process;

        /// <summary>http://127.0.0.1:PORT, without a trailing slash.</summary>
        public string BaseUrl { get; }

        public int Port { get; }

        /// <summary>Starts it with the seed data shipped beside it; usable as an xunit class fixture.</summary>
        public HttpStandInProcess() : this(null, null)
        {
        }

        /// <param name="wcfBase">net.tcp base address that the service-path look-up answers with.</param>
        /// <param name="dataFile">Seed file instead of the standin-data.json shipped beside the program.</param>
        public static HttpStandInProcess Start(string wcfBase = null, string dataFile = null)
        {
            return new HttpStandInProcess(wcfBase, dataFile);
        }

        private HttpStandInProcess(string wcfBase, string dataFile)
        {
            Port = FreePort();
            BaseUrl = "http://127.0.0.1:" + Port;
            string arguments = $"\"{FindProgram()}\" --urls {BaseUrl}"
                + (wcfBase == null ? "" : $" --wcf {wcfBase}")
                + (dataFile == null ? "" : $" --data \"{dataFile}\"");
            process = new Process
            {
                StartInfo = new ProcessStartInfo("dotnet", arguments)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                }
            };
            var ready = new ManualResetEventSlim();
            var errors = new StringBuilder();
            process.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("HttpStandIn ready")) ready.Set(); };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (errors) errors.AppendLine(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            if (!ready.Wait(TimeSpan.FromSeconds(30)))
            {
                Dispose();
                lock (errors) throw new InvalidOperationException("The HTTP stand-in did not start: " + errors);
            }
        }

        public void Dispose()
        {
            try
            {
                if (!process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }
            }
            catch (InvalidOperationException)
            {
                // it ended on its own meanwhile
            }
            process.Dispose();
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string FindProgram()
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string dll = Path.Combine(dir.FullName, "stubs", "HttpStandIn", "bin", "Debug", "net10.0", "HttpStandIn.dll");
                if (File.Exists(dll))
                    return dll;
            }
            throw new FileNotFoundException("Build stubs/HttpStandIn first: HttpStandIn.dll was not found above " + AppDomain.CurrentDomain.BaseDirectory);
        }
    }
}
