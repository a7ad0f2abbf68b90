/*
 * Starts a Host on a free port and connects a duplex service client to its address, with a
 * callback that routes events by type to handlers. Subscribing to company 1 is expected to deliver
 * queue member events followed by a complete-state end marker. Setting DND on an extension then
 * has to come back as a DND event for that extension and company. TaskCompletionSources turn the
 * callback events into waits limited to five seconds.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using AsteriskService.Services.Contracts;
using AsteriskService.Services.Contracts.Callback;
using AsteriskService.Services.DTO.Events;
using BackendService.WCF.Client;
using BackendService.WCF.DataService.Contracts;
using BackendStandIn;
using Xunit;

namespace Communicator.Tests.Backend
{
    public class BackendStandInTests
    {
        [Fact]
        public void AsteriskClientSubscribesGetsTheStateAndSeesItsDndEvent()
        {
            using (Host host = Host.Start(Communicator.Tests.StandIns.HttpStandInProcess.FreePort()))
            {
                var callback = new AsteriskCallback();
                var complete = new TaskCompletionSource<bool>();
                var dnd = new TaskCompletionSource<DNDOnEvent>();
                var members = new List<QueueMemberAddedEvent>();
                callback.AddHandler<QueueMemberAddedEvent>(e => members.Add(e));
                callback.AddHandler<CompleteStateEndEvent>(e => complete.TrySetResult(true));
                callback.AddHandler<DNDOnEvent>(e => dnd.TrySetResult(e));
                // Only the last argument, the list holding the host's address, is specific to this
                // test; the numbers go straight to WCFConfiguration.
                var configuration = new WCFConfiguration(0, 10, 5, 10, 600, 15, false, new List<string> { host.AsteriskAddress });
                using (var client = new WCFServiceFactory().CreateWCFService<IAsteriskService, BaseAsteriskCallback>(new WCFUser("anna-token"), callback, configuration))
                {
                    Assert.Equal(WCFState.Connected, client.State);
                    client.Instance.SubscribeToCompany(1);
                    // Members are checked only after the end marker has arrived, so the single
                    // added member is counted against the full state.
                    Assert.True(complete.Task.Wait(5000));
                    Assert.Equal("SIP/201", Assert.Single(members).Iface);

                    Assert.True(client.Instance.SetDND(1, "202"));
                    Assert.True(dnd.Task.Wait(5000));
                    Assert.Equal("202", dnd.Task.Result.Extension);
                    Assert.Equal(1, dnd.Task.Result.CompanyID);
                }
            }
        }
    }
}
