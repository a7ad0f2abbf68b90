/*
 * Declares the duplex WCF operations that clients call on the telephony service for a given
 * company, and pairs them with IAsteriskCallback for event delivery. A client subscribes to a
 * company with a one-way call, and events then arrive through its callback. The remaining
 * operations act on extensions, queues and channels, and either report success as a bool or return
 * data. Every operation takes companyID as its first parameter.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using AsteriskService.Services.DTO;
using BackendService.WCF.DataService.Contracts;
using BackendService.WCF.DataService.Contracts.Callback;

namespace AsteriskService.Services.Contracts
{
    [ServiceContract(CallbackContract = typeof(Callback.IAsteriskCallback))]
    public interface IAsteriskService : IWCFService, ICallBackService
    {
        /// <summary>
        /// This is one-way: it returns as soon as the message is sent, and failures on the service
        /// side are not reported to the caller. The attribute is given the parameter name
        /// CompanyID.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        [SubscriptionAttribute("CompanyID")]
        void SubscribeToCompany(int companyID);

        /// <summary>
        /// Also one-way, so the client cannot tell whether the unsubscription succeeded.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        [UnsubscriptionAttribute("CompanyID")]
        void UnsubscribeCompany(int companyID);

        /// <summary>
        /// Request-reply: the caller blocks until the service returns the bool or an error.
        /// </summary>
        [OperationContract]
        bool SetDND(int companyID, string extension);

        [OperationContract]
        bool RemoveDND(int companyID, string extension);

        [OperationContract]
        bool SetPause(int companyID, string extension);

        [OperationContract]
        bool RemovePause(int companyID, string extension);

        [OperationContract]
        bool SetNOC(int companyID, string extension);

        [OperationContract]
        bool RemoveNOC(int companyID, string extension);

        [OperationContract]
        bool SetCallForward(int companyID, string extension, string callForwardExtension);

        [OperationContract]
        bool RemoveCallForward(int companyID, string extension);

        [OperationContract]
        bool LogCallForwardPBX(int companyID, int employeeID, string extension, string callForwardExtension, Int32 scheduleID, bool isRemoved);

        [OperationContract]
        bool SetDualCall(int companyID, string extension, string dualExtension);

        [OperationContract]
        bool RemoveDualCall(int companyID, string extension);

        [OperationContract]
        bool AddMemberToQueue(int companyID, string queue, string extension, int priority);

        /// <summary>
        /// priority is nullable, so a caller may omit it; position is always required.
        /// </summary>
        [OperationContract]
        bool AddMemberToLinearQueue(int companyID, string queue, string extension, int position, Int32? priority);

        /// <summary>
        /// Removal is by iface rather than by extension, as used in the add operations.
        /// </summary>
        [OperationContract]
        bool RemoveMemberFromQueue(int companyID, string queue, string iface);

        /// <summary>
        /// The Routed variants here and below take a ConnectionMethod; apart from that,
        /// MakeCallRouted has MakeCall's parameters.
        /// </summary>
        [OperationContract]
        bool MakeCallRouted(int companyID, string from, string to, string fromDescription, string toDescription, ConnectionMethod route);

        [OperationContract]
        bool MakeCall(int companyID, string from, string to, string fromDescription, string toDescription);

        [OperationContract]
        bool QueueOutgoingCall(int companyID, string queue, string numbertodial);

        [OperationContract]
        bool MakeKnockOnCall(int companyID, string from, string to, string fromDescription, string toDescription, bool knockOn);

        [OperationContract]
        bool TransferCall(int companyID, string channel, string extension, string callerid);

        /// <summary>
        /// Unlike TransferCall, this takes extension, channel and a to target, and has no caller ID
        /// argument.
        /// </summary>
        [OperationContract]
        bool TransferCallRouted(int companyID, string extension, string channel, string to, ConnectionMethod route);

        [OperationContract]
        bool TakeCall(int companyID, string channel, string destinationExtension);

        [OperationContract]
        bool TakeCallByAutoAnswer(int companyID, string channel, string destinationExtension, bool autoAnswer);


        [OperationContract]
        bool TakeRingingCall(int companyID, string channel, string extension);

        [OperationContract]
        bool BridgeCalls(int companyID, string channelA, string channelB);

        [OperationContract]
        bool HangupCall(int companyID, string channel);

        [OperationContract]
        bool HangupCallRouted(int companyID, string channel, ConnectionMethod route);

        /// <summary>
        /// MuteAudioDirection selects which direction is muted; UnmuteAudio takes the same
        /// argument.
        /// </summary>
        [OperationContract]
        bool MuteAudio(int companyID, string channel, MuteAudioDirection direction);

        [OperationContract]
        bool UnmuteAudio(int companyID, string channel, MuteAudioDirection direction);

        [OperationContract]
        bool StartAttendedTransferCall(int companyID, string channel, string to);

        /// <summary>
        /// Complete and cancel identify the transfer by extension, while the start takes the
        /// channel.
        /// </summary>
        [OperationContract]
        bool CompleteAttendedTransferCall(int companyID, string extension);

        [OperationContract]
        bool CancelAttendedTransferCall(int companyID, string extension);

        [OperationContract]
        bool StartAttendedTransferCallRouted(int companyID, string extension, string to, ConnectionMethod route);

        [OperationContract]
        bool CompleteAttendedTransferCallRouted(int companyID, string extension, ConnectionMethod route);

        [OperationContract]
        bool CancelAttendedTransferCallRouted(int companyID, string extension, ConnectionMethod route);

        [OperationContract]
        string ReloadExtension(int companyID, string extension);

        /// <summary>
        /// Returns an int, not a ConnectionMethod value.
        /// </summary>
        [OperationContract]
        int GetConnectionMethodToPhone(int companyID, string extension, string ip);

        /// <summary>
        /// There is no IsOneWay, so despite the void return the caller still waits for completion
        /// and can receive errors.
        /// </summary>
        [OperationContract]
        void LogActionOverPhone(int companyID, string action, string from, string to, string fromDescription, string toDescription);

        [OperationContract]
        string GetExtensionIP(int companyID, string extension);
    }
}
