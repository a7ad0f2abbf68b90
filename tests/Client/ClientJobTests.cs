/*
 * The IxtaVia.Client REST and websocket clients against the HTTP stand-in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using AsteriskService.Services.DTO;
using AsteriskService.Services.DTO.Events;
using Communicator.Services.DTO;
using Communicator.Tests.StandIns;
using IxtaVia.Client;
using IxtaVia.Client.Base;
using IxtaVia.Client.Interfaces;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Communicator.Tests.Client
{
    /// <summary>
    /// One HttpStandInProcess fixture is shared across the class, so data written by one test, such
    /// as saved settings, stays visible to the others.
    /// </summary>
    public class ClientJobTests : IClassFixture<HttpStandInProcess>
    {
        private readonly HttpStandInProcess standIn;

        public ClientJobTests(HttpStandInProcess standIn) => this.standIn = standIn;

        // ServerCreator gives http/ws only to a "localhost" base address.
        private string BaseAddress => "localhost:" + standIn.Port;

        /// <summary>
        /// Every client uses the Custom server choice with a localhost base address, which gives
        /// plain http and ws schemes on the local port.
        /// </summary>
        private T Create<T>() where T : class => new IxtaViaClient2().CreateClient<T>(Servers.Custom, BaseAddress);

        /// <summary>
        /// The default credentials are ones the seed data accepts; the error test passes a wrong
        /// password to get a refused login.
        /// </summary>
        private ICommunicatorRestClient Communicator(string user = "anna", string password = "anna-pw")
        {
            var client = Create<ICommunicatorRestClient>();
            client.SetCredentials(user, password);
            return client;
        }

        private IAsteriskRestClient Asterisk()
        {
            var client = Create<IAsteriskRestClient>();
            client.SetCredentials("anna", "anna-pw");
            return client;
        }

        // Repeats trigger until the event has arrived: the subscription travels on another connection.
        private static async Task<T> Receive<T>(TaskCompletionSource<T> received, Func<Task> trigger)
        {
            // Tries at most 50 times, waiting up to 200 ms after each trigger, so about ten
            // seconds plus trigger time before failing; a trigger may run again while an event is
            // still on its way, which is why the handlers use TrySetResult.
            for (int i = 0; i < 50 && !received.Task.IsCompleted; i++)
            {
                await trigger();
                await Task.WhenAny(received.Task, Task.Delay(200));
            }
            Assert.True(received.Task.IsCompleted, "no event arrived");
            return received.Task.Result;
        }

        private static void Connect(Action<OnConnected> hook, Action connect)
        {
            // The handler is hooked before connect runs, so a connection made at once is not
            // missed; the wait allows ten seconds.
            var connected = new ManualResetEventSlim();
            hook(() => connected.Set());
            connect();
            Assert.True(connected.Wait(10000), "websocket not connected");
        }

        [Fact]
        public async Task CommunicatorRestClient_LogsIn_ReadsCompanyData_SavesRemoves_Settings()
        {
            var client = Communicator();
            Assert.Equal(101, (await client.Login()).Data.ID);
            Assert.Contains((await client.GetEmployees(1)).Data, e => e.ID == 102);
            Assert.NotNull((await client.GetMessageLogs(1)).Data);

            // Extension 290 is saved, read back by company and extension, removed, and then read
            // as null, so the switch box does not outlive the test.
            var box = new SwitchBox { CompanyID = 1, Extension = 290, Name = "front desk" };
            Assert.True((await client.SaveSwitchBox(box)).Success);
            Assert.Equal("front desk", (await client.GetSwitchBox(1, 290)).Data.Name);
            Assert.True((await client.RemoveSwitchBox(box)).Data);
            Assert.Null((await client.GetSwitchBox(1, 290)).Data);

            // The settings group gets a new GUID each run; LoadEmployeeSettings is expected to
            // return the group just saved.
            Assert.True((await client.SaveSettings(new SettingGroup { ID = Guid.NewGuid(), Name = "Client root" })).Data);
            Assert.Equal("Client root", (await client.LoadEmployeeSettings()).Data.Name);
        }

        [Fact]
        public async Task AddressArguments_ArriveEscapedAndInvariant_UnderDanishCulture()
        {
            // Danish culture uses a comma as decimal separator and its own date formats, so
            // arguments formatted with the current culture would reach the server changed; the
            // finally block restores the thread's culture.
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("da-DK");
            try
            {
                var client = Communicator();
                var when = new DateTime(2026, 12, 24, 18, 30, 0);
                var entry = (await client.GetCurrentStateEntry(101)).Data;
                // The postponed time is read back through the current state entry and must equal
                // the sent value exactly.
                Assert.True((await client.PostponeEmployeeState(entry.ID, when)).Data);
                Assert.Equal(when, (await client.GetCurrentStateEntry(101)).Data.PlannedEndTime);
                // The ampersand in the message has to be escaped, or the query would split at it;
                // the sent list is then read over plain HTTP to see what the server received.
                Assert.True((await client.SendSMS("+4520000101", new List<string> { "+4520000102" }, "Tom & Jerry")).Data);
                using (var http = new HttpClient())
                    Assert.Contains(JArray.Parse(await http.GetStringAsync(standIn.BaseUrl + "/gateway/SMS/v1/Sent")),
                        sms => (string)sms["From"] == "+4520000101" && (string)sms["Message"] == "Tom & Jerry");
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public async Task AsteriskRestClient_ControlsCallsAndExtensionFeatures()
        {
            var client = Asterisk();
            Assert.True((await client.MakeCall(1, "201", "202")).Data);
            Assert.True((await client.SetDND(1, "201")).Data);
            Assert.True((await client.RemoveDND(1, "201")).Data);
            Assert.True((await client.AddMemberToQueue(1, "sales", "202", 1)).Data);
            // Only checks that some address comes back for the extension.
            Assert.False(string.IsNullOrEmpty((await client.GetExtensionIp(1, "201")).Data));
        }

        [Fact]
        public async Task AsteriskWebsocketClient_ReceivesTheEventsItSubscribedTo()
        {
            var rest = Asterisk();
            using (var socket = Create<IAsteriskWebsocketClient>())
            {
                socket.SetCredentials("anna", "anna-pw");
                Connect(h => socket.OnConnectedEvent += h, socket.Connect);
                var received = new TaskCompletionSource<AsteriskEvent>();
                // Subscribes to company 1 for the DND on event type alone; the handler keeps only
                // the first event.
                socket.Subscribe(new[] { 1 }, new[] { typeof(DNDOnEvent) }, e => received.TrySetResult(e));

                // SetDND is repeated until the event arrives, because the subscription travels on
                // another connection and may not be active when the first call is made.
                var dnd = Assert.IsType<DNDOnEvent>(await Receive(received, () => rest.SetDND(1, "202")));
                Assert.Equal("202", dnd.Extension);
            }
        }

        [Fact]
        public async Task AsteriskWebsocketClient_SubscribedWhileStillConnectingReceivesEvents()
        {
            var rest = Asterisk();
            using (var socket = Create<IAsteriskWebsocketClient>())
            {
                socket.SetCredentials("anna", "anna-pw");
                // Unlike the test above, Subscribe follows Connect without waiting for the
                // connected event, so the subscription has to take effect once the socket
                // connects.
                socket.Connect();
                var received = new TaskCompletionSource<AsteriskEvent>();
                socket.Subscribe(new[] { 1 }, new[] { typeof(DNDOnEvent) }, e => received.TrySetResult(e));

                Assert.IsType<DNDOnEvent>(await Receive(received, () => rest.SetDND(1, "202")));
            }
        }

        [Fact]
        public async Task CommunicatorWebsocketClient_RaisesItsNotifyEvents()
        {
            var rest = Communicator();
            using (var socket = Create<ICommunicatorWebsocketClient>())
            {
                var received = new TaskCompletionSource<EmployeeStateEntry>();
                // The state change is expected through EmployeeStateChangeEvent, attached before
                // connecting, rather than through the subscription callback, which does nothing.
                socket.EmployeeStateChangeEvent += e => received.TrySetResult(e);
                socket.SetCredentials("anna", "anna-pw");
                Connect(h => socket.OnConnectedEvent += h, socket.Connect);
                socket.SubscribeWithCompany(1, e => { });

                // Sets employee 102 of company 1 to state 2 and expects the raised entry to name
                // that employee.
                var entry = await Receive(received, () => rest.SetEmployeeState(1, 102, 2));
                Assert.Equal(102, entry.EmployeeID);
            }
        }

        [Fact]
        public async Task LightClient_MakesLoggedInClients()
        {
            ILightClient factory = new LightClient();
            // This factory takes the credentials itself, so the client logs in without
            // SetCredentials.
            var client = factory.CreateClient<ICommunicatorRestClient>(Servers.Custom, "ben", "ben-pw", baseAddress: BaseAddress);
            Assert.Equal(102, (await client.Login()).Data.ID);
        }

        [Fact]
        public async Task StaticFactories_GiveWorkingClients()
        {
            // The parameterless static factory gets no address, so the request below passes a full
            // URL.
            var rest = IxtaViaClient2.CreateClient<IRestClient>();
            rest.SetCredentials("anna", "anna-pw");
            var companies = await rest.SendAsync<RestResponse<List<Company>>>(standIn.BaseUrl + "/api/CommunicatorDataService/v1/Companies", HttpMethod.Post, null);
            Assert.Contains(companies.Data, c => c.ID == 2);

            // This factory takes only the base address; credentials are set afterwards.
            var communicator = IxtaViaClient.CreateClient<ICommunicatorRestClient>(BaseAddress);
            communicator.SetCredentials("cara", "cara-pw");
            Assert.Equal(201, (await communicator.Login()).Data.ID);
        }

        [Fact]
        public async Task Errors_WrongCredentialsThrow_ApplicationFaultsAreReturned()
        {
            // A refused login surfaces as an HttpRequestException, while the application fault
            // below comes back as a result with Success false and a status code.
            await Assert.ThrowsAsync<HttpRequestException>(() => Communicator("anna", "wrong").Login());

            // Hanging up a channel that does not exist is expected to give a 404 fault.
            var fault = await Asterisk().HangupCallRouted(1, "SIP/none", ConnectionMethod.Direct);
            Assert.False(fault.Success);
            Assert.Equal(404, fault.Fault.ErrorStatusCode);
        }

        [Fact]
        public async Task AsteriskWebsocket_PublishedListDeliversEveryEvent_CallCanBeHungUp()
        {
            var rest = Asterisk();
            using (var socket = Create<IAsteriskWebsocketClient>())
            {
                socket.SetCredentials("anna", "anna-pw");
                Connect(h => socket.OnConnectedEvent += h, socket.Connect);
                var calls = new List<CallEvent>();
                var both = new TaskCompletionSource<bool>();
                // A null type list subscribes to every event type; the handler keeps call events
                // only, under a lock because events arrive on another thread, and completes once
                // two have arrived.
                socket.Subscribe(new[] { 1 }, null, e => { lock (calls) if (e is CallEvent c) { calls.Add(c); if (calls.Count == 2) both.TrySetResult(true); } });

                await Receive(both, () => rest.MakeCall(1, "201", "202"));
                // The two call events are expected in the order of caller, then callee.
                lock (calls) Assert.Equal(new[] { "201", "202" }, new[] { calls[0].Extension, calls[1].Extension });
                // The channel of the first event hangs up the call just made.
                Assert.True((await rest.HangupCallRouted(1, calls[0].Channel, ConnectionMethod.Direct)).Data);
            }
        }
    }
}
