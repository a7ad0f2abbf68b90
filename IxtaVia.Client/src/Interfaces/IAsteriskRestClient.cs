using System;
using System.Threading.Tasks;
using AsteriskService.Services.DTO;
using IxtaVia.Client.Base;

namespace IxtaVia.Client.Interfaces
{
    public interface IAsteriskRestClient : IDisposable
    {
        void SetToken(string token);
        void SetCredentials(string user, string password);

        /// <summary>
        /// Sets DND or Silent mode true.
        /// </summary>
        /// <param name="extension">asterisk extension</param>
        [Route("Extensions/{0}/DND")]
        Task<RestResponse<bool>> SetDND(int company, string extension);

        /// <summary>
        /// Bridge two phones and dial both the extensions
        /// </summary>
        /// <param name="from">from extension</param>
        /// <param name="to">To extension</param>
        [Route("Calls")]
        Task<RestResponse<bool>> MakeCall(int company, string from, string to, string fromDescription = null, string toDescription = null);

        /// <summary>
        /// Set Botton Call Mapping.
        /// </summary>
        /// <param name="mobileNumber">mobile number</param>
        /// <param name="outGoingCallerId">Phone Mapping number</param>
        [Route("Extensions/{0}/OutGoingCallerId")]
        Task<RestResponse<bool>> SetOutGoingCallerId(int company, string mobileNumber, string outGoingCallerId);

        /// <summary>
        /// To update the employee queue Priority
        /// </summary>
        /// <param name="queue">queue the employee is belongs</param>
        /// <param name="extension">asterisk extension</param>
        /// <param name="priority">Employee Priority</param>
        [Route("Queues/{0}/Members")]
        Task<RestResponse<bool>> AddMemberToQueue(int company, string queue, string extension, int priority);

        /// <summary>
        /// Removes member from the queue.
        /// </summary>
        /// <param name="queue">queue the employee is belong</param>
        /// <param name="iface">asterisk extension</param>
        [Route("Queues/{0}/Members")]
        Task<RestResponse<bool>> RemoveMemberFromQueue(int company, string queue, string iface);

        /// <summary>
        /// Set DND or Silent mode false
        /// </summary>
        /// <param name="extension">asterisk extension</param>
        [Route("Extensions/{0}/DND")]
        Task<RestResponse<bool>> RemoveDND(int company, string extension);

        /// <summary>
        /// Set pause mode True
        /// </summary>
        /// <param name="extension">asterisk extension</param>
        [Route("Extensions/{0}/Pause")]
        Task<RestResponse<bool>> SetPause(int company, string extension);

        /// <summary>
        /// Set pause mode false
        /// </summary>
        /// <param name="extension">asterisk extension</param>
        [Route("Extensions/{0}/Pause")]
        Task<RestResponse<bool>> RemovePause(int company, string extension);

        /// <summary>
        /// Set Call forward
        /// </summary>
        /// <param name="extension">Asterisk extension</param>
        [Route("Extensions/{0}/CallForward")]
        Task<RestResponse<bool>> SetCallForward(int company, string extension, string cfwdExtension);

        /// <summary>
        /// Remove Call forward
        /// </summary>
        /// <param name="extension">Asterisk extension</param>
        [Route("Extensions/{0}/CallForward")]
        Task<RestResponse<bool>> RemoveCallForward(int company, string extension);

        /// <summary>
        /// Logs PBX Calls Against Call Forwarding
        /// </summary>
        /// <param name="employeeID"></param>
        /// <param name="extension">Asterisk extension</param>
        /// <param name="callForwardExtension">Call Forward Extension</param>
        /// <param name="scheduleID">ScheduleID</param>
        /// <param name="isRemoved">Is Removing Call Forward. Will set to true if removing a call forward</param>
        [Route("LogCallForwardPBX")]
        Task<RestResponse<bool>> LogCallForwardPBX(int company, int employeeID, string extension, string callForwardExtension, int scheduleID, bool isRemoved);

        /// <summary>
        /// Extension to dual
        /// </summary>
        /// <param name="extension">asterisk extension</param>
        /// <param name="dualExtension">Call forwarding extension</param>
        [Route("Extensions/{0}/Dual")]
        Task<RestResponse<bool>> SetDualCall(int company, string extension, string dualExtension);

        /// <summary>
        /// Remove call dual
        /// </summary>
        /// <param name="extension">asterisk extension</param>
        [Route("Extensions/{0}/Dual")]
        Task<RestResponse<bool>> RemoveDualCall(int company, string extension);

        /// <summary>
        /// Set Employee HD Voice
        /// </summary>
        /// <param name="extension">asterisk extension</param>
        [Route("Extensions/{0}/Noc")]
        Task<RestResponse<bool>> SetNOC(int company, string extension);

        /// <summary>
        /// Remove Employee HD Voice
        /// </summary>
        /// <param name="extension">asterisk extension</param>
        [Route("Extensions/{0}/Noc")]
        Task<RestResponse<bool>> RemoveNOC(int company, string extension);

        /// <summary>
        /// This method will reload extension on Asterisk System.
        /// </summary>
        /// <param name="extension">asterisk extension</param>
        [Route("Extensions/{0}/Reload")]
        Task<RestResponse<string>> ReloadExtension(int company, string extension);

        /// <summary>
        /// Add a member to the linear queue
        /// </summary>
        [Route("LinearQueues/{0}/Members")]
        Task<RestResponse<bool>> AddMemberToLinearQueue(int company, string queue, string extension, int position, int? priority);

        /// <summary>
        /// Toggles the switch leg.
        /// </summary>
        /// <param name="extension">The extension.</param>
        /// <param name="leg">The leg, 1 or 2.</param>
        [Route("Switch/Extension={0}&Leg={1}")]
        Task<RestResponse<string>> ToggleSwitchLeg(int company, string extension, string leg);

        /// <summary>
        /// Gets the state of the switch box.
        /// </summary>
        /// <param name="extension">The extension.</param>
        [Route("SwitchBox/Extension={0}")]
        Task<RestResponse<string>> GetSwitchBoxState(int company, string extension);

        /// <summary>
        /// Sets or changess the state of the switch box.
        /// </summary>
        /// <param name="extension">The extension.</param>
        /// <param name="state">A - A leg, B - B Leg.</param>
        [Route("SwitchBox/Extension={0}&State={1}")]
        Task<RestResponse<string>> SetSwitchBoxState(int company, string extension, string state);

        [Route("Calls/Bridge")]
        Task<RestResponse<bool>> BridgeCalls(int company, string channelA, string channelB);

        [Route("Calls/Transfer")]
        Task<RestResponse<bool>> TransferCall(int company, string channel, string extension, string callerid);

        [Route("Calls/TransferRouted")]
        Task<RestResponse<bool>> TransferCallRouted(int company, string channel, string extension, string callerid, ConnectionMethod route);

        [Route("Calls/TakeRinging")]
        Task<RestResponse<bool>> TakeCall(int company, string channel, string extension);

        [Route("Calls/TakeRingingByAutoAnswer")]
        Task<RestResponse<bool>> TakeCallByAutoAnswer(int company, string channel, string extension, bool autoAnswer);

        /// <summary>
        /// Perform connect call
        /// </summary>
        [Route("CallsRouted")]
        Task<RestResponse<bool>> MakeCallRouted(int company, string from, string to, string fromDescription = null, string toDescription = null, ConnectionMethod route = ConnectionMethod.Direct);

        /// <summary>
        /// Perform connect knock on call
        /// </summary>
        [Route("CallsKnockOn")]
        Task<RestResponse<bool>> MakeKnockOnCall(int company, string from, string to, string fromDescription = null, string toDescription = null, bool knockOn = false);

        /// <summary>
        /// Hangup the call by channel name
        /// </summary>
        /// <param name="channel">the channel to hand up</param>
        [Route("Calls")]
        Task<RestResponse<bool>> HangupCall(int company, string channel);

        /// <summary>
        /// Hangs up the call.
        /// </summary>
        /// <param name="channel">The channel.</param>
        [Route("CallsRouted")]
        Task<RestResponse<bool>> HangupCallRouted(int company, string channel, ConnectionMethod route);

        [Route("Calls/AttendedTransferStart")]
        Task<RestResponse<bool>> StartAttendedTransfer(int company, string channel, string to);

        [Route("Calls/AttendedTransferStartRouted")]
        Task<RestResponse<bool>> StartAttendedTransferRouted(int company, string channel, string to, ConnectionMethod route);

        /// <summary>
        /// Cancels the attended transfer of the extension
        /// </summary>
        /// <param name="extension">asterisk extension</param>
        [Route("Calls/CancelAttendedTransfer")]
        Task<RestResponse<bool>> CancelAttendedTransfer(int company, string extension);

        /// <summary>
        /// Cancels the attended transfer of the extension
        /// </summary>
        /// <param name="extension">asterisk extension</param>
        [Route("Calls/CancelAttendedTransferRouted")]
        Task<RestResponse<bool>> CancelAttendedTransferRouted(int company, string extension, ConnectionMethod route);

        /// <summary>
        /// Completes the attended transfer of the extension
        /// </summary>
        /// <param name="extension">asterisk extension</param>
        [Route("Calls/CompleteAttendedTransfer")]
        Task<RestResponse<bool>> CompleteAttendedTransfer(int company, string extension);

        /// <summary>
        /// Completes the attended transfer of the extension
        /// </summary>
        /// <param name="extension">asterisk extension</param>
        [Route("Calls/CompleteAttendedTransferRouted")]
        Task<RestResponse<bool>> CompleteAttendedTransferRouted(int company, string extension, ConnectionMethod route);

        [Route("GetConnectionMethodToPhone")]
        Task<RestResponse<int>> GetConnectionMethodToPhone(int company, string extension, string ip);

        [Route("LogActionOverPhone")]
        Task<RestResponse<bool>> LogActionOverPhone(int company, string action, string from, string to, string fromDescription, string toDescription);

        [Route("ExtensionIp")]
        Task<RestResponse<string>> GetExtensionIp(int company, string extension);
    }
}
