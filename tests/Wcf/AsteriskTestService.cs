/*
 * Hosts a WCF service inside the test process for the client tests, one service instance per
 * session, with calls allowed to run at the same time. Start opens it on a free local port over
 * net.tcp and returns the open host for the caller to close. Operations that answer through the
 * client's callback channel do so while the call is still running, so the client receives the
 * event during its own request. Results are recorded in static members, so tests read them after
 * the client calls without holding a reference to any service instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using AsteriskService.Services.Contracts;
using AsteriskService.Services.Contracts.Callback;
using AsteriskService.Services.DTO;
using AsteriskService.Services.DTO.Events;
using BackendService.WCF.Client;

namespace Communicator.Tests.Wcf
{
    /// <summary>
    /// In-process IAsteriskService for the client tests: refuses the token "bad", records tokens
    /// and subscriptions, answers SetDND with a DNDOnEvent and HangupCall with a fault.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class AsteriskTestService : IAsteriskService
    {
        /// <summary>
        /// Static, so tokens from every session and service instance collect in one list; writes
        /// lock it because calls may run concurrently.
        /// </summary>
        public static readonly List<string> Tokens = new List<string>();
        /// <summary>
        /// Company ids in the order they were subscribed; repeats are kept.
        /// </summary>
        public static readonly List<int> Subscriptions = new List<int>();
        /// <summary>
        /// Channel of the most recent session whose Ping was accepted.
        /// </summary>
        public static IContextChannel LastSession;

        /// <summary>
        /// The port is asked from FreePort rather than fixed, and the address is handed back for
        /// the client to connect to.
        /// </summary>
        public static ServiceHost Start(out string address)
        {
            address = $"net.tcp://127.0.0.1:{Communicator.Tests.StandIns.HttpStandInProcess.FreePort()}/api/v1/AsteriskService";
            var host = new ServiceHost(typeof(AsteriskTestService));
            // SecurityMode.None leaves the net.tcp binding without transport security, so the
            // client binding must use the same setting.
            host.AddServiceEndpoint(typeof(IAsteriskService), new NetTcpBinding(SecurityMode.None), address);
            // Behaviours must be in the description before Open to take effect.
            host.Description.Behaviors.Add(new BackendStandIn.Host.FaultPassing());
            host.Open();
            return host;
        }

        /// <summary>A fault code Mono can send and read back: its namespace must be declared on the envelope.</summary>
        private static FaultCode Code(string name) => new FaultCode(name, WCFUser.TokenHeaderNamespace);

        /// <summary>
        /// Valid only during a service operation, where OperationContext.Current is set; it gives
        /// the callback of the client that made the call.
        /// </summary>
        private static IAsteriskCallback Callback => OperationContext.Current.GetCallbackChannel<IAsteriskCallback>();

        public bool Ping()
        {
            // The token comes from a custom message header named by WCFUser; GetHeader throws if
            // the client sent none.
            string token = OperationContext.Current.IncomingMessageHeaders.GetHeader<string>(WCFUser.TokenHeaderName, WCFUser.TokenHeaderNamespace);
            // Every token is recorded before the check, refused ones included.
            lock (Tokens) Tokens.Add(token);
            if (token == "bad")
                throw new FaultException("Token refused", Code("Unauthorized"));
            // Only accepted sessions are stored, so a refused Ping leaves the previous session
            // here.
            LastSession = OperationContext.Current.Channel;
            return true;
        }

        /// <summary>
        /// Sends one heartbeat back at once, whatever interval is asked for.
        /// </summary>
        public void SubscribeHeartbeat(int interval) => Callback.Heartbeat();
        public void UnsubscribeHeartbeat() { }
        public void SubscribeToCompany(int companyID) { lock (Subscriptions) Subscriptions.Add(companyID); }
        public void UnsubscribeCompany(int companyID) { }

        public bool SetDND(int companyID, string extension)
        {
            // Publishes a single event with the same company and extension to the calling client,
            // then returns true.
            Callback.PublishEvents(new List<AsteriskEvent> { new DNDOnEvent { CompanyID = companyID, Extension = extension } });
            return true;
        }

        /// <summary>
        /// The fault message names the channel and the fault code is NoChannel, so a test can check
        /// both.
        /// </summary>
        public bool HangupCall(int companyID, string channel) => throw new FaultException($"No channel {channel}", Code("NoChannel"));

        /// <summary>
        /// The remaining operations do no work: each returns false, null or zero, or returns at
        /// once.
        /// </summary>
        public bool RemoveDND(int companyID, string extension) => false;
        public bool SetPause(int companyID, string extension) => false;
        public bool RemovePause(int companyID, string extension) => false;
        public bool SetNOC(int companyID, string extension) => false;
        public bool RemoveNOC(int companyID, string extension) => false;
        public bool SetCallForward(int companyID, string extension, string callForwardExtension) => false;
        public bool RemoveCallForward(int companyID, string extension) => false;
        public bool LogCallForwardPBX(int companyID, int employeeID, string extension, string callForwardExtension, int scheduleID, bool isRemoved) => false;
        public bool SetDualCall(int companyID, string extension, string dualExtension) => false;
        public bool RemoveDualCall(int companyID, string extension) => false;
        public bool AddMemberToQueue(int companyID, string queue, string extension, int priority) => false;
        public bool AddMemberToLinearQueue(int companyID, string queue, string extension, int position, int? priority) => false;
        public bool RemoveMemberFromQueue(int companyID, string queue, string iface) => false;
        public bool MakeCallRouted(int companyID, string from, string to, string fromDescription, string toDescription, ConnectionMethod route) => false;
        public bool MakeCall(int companyID, string from, string to, string fromDescription, string toDescription) => false;
        public bool QueueOutgoingCall(int companyID, string queue, string numbertodial) => false;
        public bool MakeKnockOnCall(int companyID, string from, string to, string fromDescription, string toDescription, bool knockOn) => false;
        public bool TransferCall(int companyID, string channel, string extension, string callerid) => false;
        public bool TransferCallRouted(int companyID, string extension, string channel, string to, ConnectionMethod route) => false;
        public bool TakeCall(int companyID, string channel, string destinationExtension) => false;
        public bool TakeCallByAutoAnswer(int companyID, string channel, string destinationExtension, bool autoAnswer) => false;
        public bool TakeRingingCall(int companyID, string channel, string extension) => false;
        public bool BridgeCalls(int companyID, string channelA, string channelB) => false;
        public bool HangupCallRouted(int companyID, string channel, ConnectionMethod route) => false;
        public bool MuteAudio(int companyID, string channel, MuteAudioDirection direction) => false;
        public bool UnmuteAudio(int companyID, string channel, MuteAudioDirection direction) => false;
        public bool StartAttendedTransferCall(int companyID, string channel, string to) => false;
        public bool CompleteAttendedTransferCall(int companyID, string extension) => false;
        public bool CancelAttendedTransferCall(int companyID, string extension) => false;
        public bool StartAttendedTransferCallRouted(int companyID, string extension, string to, ConnectionMethod route) => false;
        public bool CompleteAttendedTransferCallRouted(int companyID, string extension, ConnectionMethod route) => false;
        public bool CancelAttendedTransferCallRouted(int companyID, string extension, ConnectionMethod route) => false;
        public string ReloadExtension(int companyID, string extension) => null;
        public int GetConnectionMethodToPhone(int companyID, string extension, string ip) => 0;
        public void LogActionOverPhone(int companyID, string action, string from, string to, string fromDescription, string toDescription) { }
        public string GetExtensionIP(int companyID, string extension) => null;
    }
}
