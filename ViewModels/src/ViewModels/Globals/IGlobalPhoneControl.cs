/*
 * Contract for app-wide telephony actions: placing, transferring, holding, answering and hanging
 * up calls, do-not-disturb and pause, queue membership, call forwarding, dual calls, SMS, mail and
 * number checks. Most actions return a bool for success; only SendSMS is asynchronous, returning a
 * Task<bool>. Many actions come as overloads taking either an IPhoneItem or a raw number or
 * address string. GlobalProperty exposes the shared IGlobalProperty alongside these actions.
 */
using Communicator.Commands;
using Communicator.Services.DTO;
using Helpers;
using Microsoft.CSharp.RuntimeBinder;
using Models;
using MessageTemplate = Models.MessageTemplate;
using Models.Tree.Interfaces;
using Newtonsoft.Json;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;
using ViewModel.Messenger;
using ViewModels.Messages;

namespace ViewModels.Globals
{
	public interface IGlobalPhoneControl
	{
		bool IsOnHold { get; set; }
		IGlobalProperty GlobalProperty { get; }
		Task<bool> SendSMS(string[] smsTo, string smsFrom, string smsText);
		string TrimAndRemoveSpaces(string text);
		bool IsNumberValid(string number);
		bool MakeCall(IPhoneItem phone);
		bool MakeCall(string number);
		bool TransferCall(string number);
		bool TransferCall(IPhoneItem phone);
		bool TransferCallBack(IPhoneItem callOwner, IPhoneItem backToCaller);
		bool HoldCall();
		bool SetDnd(bool DND, IPhoneItem phone);
		bool SetDndOnDefaultExtension(bool DND);
		bool SetPauseOnDefaultExtension(bool pause);
		bool HangUpCall(string channel);
		bool AnswerCall();
		bool SetPause(bool pause, IPhoneItem phone);
		bool BridgeChannels(IPhoneItem DefaultExtension);
		/// <summary>
		/// The two queue-join variants differ in their int: a priority here, a position in the
		/// linear variant below.
		/// </summary>
		bool AddMemberToQueue(string queueNumber, string extension, int priority);
		bool AddMemberToLinearQueue(string queueNumber, string extension, int position);
        bool RemoveMemberFromQueue(Models.Tree.Interfaces.IQueueAgent queueAgent);
        bool SetCallForward(string extension, string callForwardExtension);
		bool RemoveCallForward(string extension);
		bool SetDualCall(string extension, string dualExtension);
		bool RemoveDualCall(string extension);
		bool SetNOC(string extension, bool NOC);
		bool TakeCallByAutoAnswer(string channel, string extension, bool autoAnswer);
		bool TakeCall(string channel, string extension);
		/// <summary>
		/// Attended transfer is split across this call and a later CompleteTransfer or
		/// CancelAttendedTransfer for the extension.
		/// </summary>
		bool StartAttendedTransferCall(string number, IPhoneItem defaultExtension);
		bool CancelAttendedTransfer(string extension);
		bool CompleteTransfer(string extension);
		bool SendMail(IPhoneItem phoneItem);
		bool SendMail(string email);
		bool SendMail(IPhoneItem phoneItem, MessageTemplate messageTemplate);
		/// <summary>
		/// Returns void, so callers get no success signal for log actions.
		/// </summary>
		void ActionOverPhoneLogs(int companyID, string action, string from, string to, string fromDescription, string toDescription);
	}
}
