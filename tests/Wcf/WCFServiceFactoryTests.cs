/*
 * Exercises the factory that builds a duplex WCF client for the Asterisk service, against a live
 * in-process test host and against ports where nothing listens. Each test creates a client through
 * Create with a token, a callback object and a configuration, then checks its State,
 * ConnectedAddress, exceptions and callback delivery. The tests read static state of
 * AsteriskTestService (Tokens, Subscriptions, LastSession) to see what the server recorded.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using AsteriskService.Services.Contracts;
using AsteriskService.Services.Contracts.Callback;
using AsteriskService.Services.DTO.Events;
using BackendService.WCF.Client;
using BackendService.WCF.Client.Exceptions;
using BackendService.WCF.DataService.Contracts;
using Xunit;

namespace Communicator.Tests.Wcf
{
    /// <summary>
    /// xUnit runs tests in the same collection one after another, which keeps these tests from
    /// clashing over the test service's shared static state.
    /// </summary>
    [Collection("AsteriskTestService")]
    public class WCFServiceFactoryTests
    {
        /// <summary>
        /// Only the address list, optional priority list and heartbeat flag vary between tests;
        /// every other constructor argument is the same for all of them.
        /// </summary>
        private static WCFConfiguration Configuration(List<string> addresses, List<int> priorities = null, bool heartbeat = false)
            => new WCFConfiguration(-1, 5, 1, 5, 600, 1, heartbeat, addresses, priorities);

        /// <summary>
        /// Builds an address on a port reported free, so nothing should answer there when the
        /// client tries it.
        /// </summary>
        private static string DeadAddress() => $"net.tcp://127.0.0.1:{Communicator.Tests.StandIns.HttpStandInProcess.FreePort()}/api/v1/AsteriskService";

        private static IWCFClient<IAsteriskService, BaseAsteriskCallback> Create(string token, BaseAsteriskCallback callback, WCFConfiguration configuration)
            => new WCFServiceFactory().CreateWCFService<IAsteriskService, BaseAsteriskCallback>(new WCFUser(token), callback, configuration);

        private static bool Subscribed(int companyID)
        {
            // Reads happen under the same lock that the tests use to clear this set.
            lock (AsteriskTestService.Subscriptions) return AsteriskTestService.Subscriptions.Contains(companyID);
        }

        [Fact]
        public void ConnectsWithTheTokenAndReceivesCallbackEvents()
        {
            using (ServiceHost host = AsteriskTestService.Start(out string address))
            {
                var callback = new AsteriskCallback();
                // Catches the first DNDOnEvent from the callback; TrySetResult does not throw if
                // the event arrives more than once.
                var received = new TaskCompletionSource<DNDOnEvent>();
                callback.AddHandler<DNDOnEvent>(e => received.TrySetResult(e));
                using (var client = Create("token-1", callback, Configuration(new List<string> { address })))
                {
                    Assert.Equal(WCFState.Connected, client.State);
                    Assert.True(client.Instance.SetDND(5, "201"));
                    Assert.True(received.Task.Wait(5000));
                    Assert.Equal("201", received.Task.Result.Extension);
                    Assert.Contains("token-1", AsteriskTestService.Tokens);
                    // A failing service call is expected to surface as WCFExecutionException,
                    // while the client stays usable enough for the assert to run.
                    Assert.Throws<WCFExecutionException>(() => client.Instance.HangupCall(5, "SIP/201-1"));
                }
            }
        }

        [Fact]
        public void TriesServersByPriorityAndSkipsThoseThatDoNotAnswer()
        {
            // Ordering by priority gives a(0), b(1), c(2), a(3); the repeated a is dropped, so
            // three addresses remain.
            var configuration = Configuration(new List<string> { "net.tcp://c", "net.tcp://a", "net.tcp://b", "net.tcp://a" }, new List<int> { 2, 0, 1, 3 });
            Assert.Equal(new[] { "net.tcp://a", "net.tcp://b", "net.tcp://c" }, configuration.OrderedAddresses());

            using (ServiceHost host = AsteriskTestService.Start(out string address))
            using (var client = Create("token-2", new AsteriskCallback(), Configuration(new List<string> { address, DeadAddress() }, new List<int> { 1, 0 })))
            {
                Assert.Equal(WCFState.Connected, client.State);
                Assert.Equal(address, client.ConnectedAddress);
            }
        }

        [Fact]
        public void NoServerLeavesItDisconnectedAndCallsThrowConnectionException()
        {
            // Creating the client does not throw when no server answers; the failure only appears
            // on the first call.
            using (var client = Create("token-3", new AsteriskCallback(), Configuration(new List<string> { DeadAddress() })))
            {
                Assert.Equal(WCFState.Disconnected, client.State);
                Assert.Throws<WCFConnectionException>(() => client.Instance.SetDND(5, "201"));
            }
        }

        [Fact]
        public void RefusedTokenThrowsAuthenticationException()
        {
            using (ServiceHost host = AsteriskTestService.Start(out string address))
                Assert.Throws<WCFAuthenticationException>(() => Create("bad", new AsteriskCallback(), Configuration(new List<string> { address })));
        }

        [Fact]
        public void ReconnectsWhenHeartbeatsStopAndRenewsSubscriptions()
        {
            using (ServiceHost host = AsteriskTestService.Start(out string address))
            using (var client = Create("token-4", new AsteriskCallback(), Configuration(new List<string> { address }, heartbeat: true)))
            {
                var reconnected = new ManualResetEventSlim();
                // Attached after the first connect, so only a reconnection can set this event.
                client.ConnectedEventHandler += reconnected.Set;
                client.Instance.SubscribeToCompany(7);
                Assert.True(SpinWait.SpinUntil(() => Subscribed(7), 5000));
                // Clearing the set means the later check passes only if the client subscribes
                // again after reconnecting.
                lock (AsteriskTestService.Subscriptions) AsteriskTestService.Subscriptions.Clear();

                // Aborting the server-side session cuts the channel, and the heartbeat-enabled
                // client has to notice this and reconnect on its own.
                AsteriskTestService.LastSession.Abort();

                Assert.True(reconnected.Wait(10000));
                Assert.Equal(WCFState.Connected, client.State);
                Assert.True(SpinWait.SpinUntil(() => Subscribed(7), 5000));
            }
        }
    }
}
