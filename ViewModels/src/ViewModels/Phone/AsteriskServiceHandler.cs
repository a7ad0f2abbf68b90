/*
 * Passes each phone-control request to the held IAsteriskService, adding the handler's CompanyID,
 * and funnels every one through the private Call helper. Call runs the request only while a
 * service is held. When the service is missing or the request throws, it returns default(T), so
 * the bool methods answer false and GetExtensionIP answers null. Dispose drops the service, so
 * every later request returns the default without reaching the exchange. GetExtensionIP and
 * LogActionOverPhone take their own company ID in place of CompanyID.
 */
namespace ViewModels
{
    using System;
    using System.Runtime.CompilerServices;
    using AsteriskService.Services.Contracts;
    using AsteriskService.Services.DTO;
    using Helpers;

    /// <summary>
    /// Call control of the company's phones through the WCF IAsteriskService that CommunicatorHandler connects.
    /// A call that fails on the wire is logged and answers false.
    /// </summary>
    public class AsteriskServiceHandler : IDisposable
    {
        /// <summary>
        /// Set by the constructor and nulled by Dispose. Call checks it before every request, so a
        /// disposed handler quietly returns defaults.
        /// </summary>
        private IAsteriskService _service;

        public AsteriskServiceHandler(IAsteriskService service)
        {
            _service = service;
        }

        /// <summary>
        /// Each lambda reads this when it runs, not when the handler is built. It is 0 until set,
        /// and a change applies to every later request.
        /// </summary>
        public int CompanyID { get; set; }

        /// <summary>
        /// The compiler fills name with the calling public method's name, so a logged failure shows
        /// which operation failed without each wrapper passing it.
        /// </summary>
        private T Call<T>(Func<IAsteriskService, T> operation, [CallerMemberName] string name = null)
        {
            try
            {
                if (_service != null)
                    return operation(_service);
            }
            catch (Exception e)
            {
                Logger.LogError(e, name);
            }
            // Reached both when no service is held and after a caught exception, so callers cannot
            // tell the two apart.
            return default(T);
        }

        public bool MakeCall(string from, string to, string fromDescription, string toDescription, bool knockOn)
        {
            // knockOn picks the knock-on endpoint, which is always given true as its last
            // argument; otherwise the plain MakeCall endpoint is used.
            return Call(s => knockOn ? s.MakeKnockOnCall(CompanyID, from, to, fromDescription, toDescription, true)
                : s.MakeCall(CompanyID, from, to, fromDescription, toDescription));
        }

        public bool MakeCall(string from, string to, string fromDescription, string toDescription, ConnectionMethod route)
            => Call(s => s.MakeCallRouted(CompanyID, from, to, fromDescription, toDescription, route));

        public bool TransferCall(string channel, string extension, string callerId)
            => Call(s => s.TransferCall(CompanyID, channel, extension, callerId));

        public bool TransferCall(string extension, string channel, string to, ConnectionMethod route)
            => Call(s => s.TransferCallRouted(CompanyID, extension, channel, to, route));

        public bool StartAttendedTransferCall(string channel, string to)
            => Call(s => s.StartAttendedTransferCall(CompanyID, channel, to));

        public bool StartAttendedTransferCall(string extension, string to, ConnectionMethod route)
            => Call(s => s.StartAttendedTransferCallRouted(CompanyID, extension, to, route));

        public bool CompleteAttendedTransferCall(string extension)
            => Call(s => s.CompleteAttendedTransferCall(CompanyID, extension));

        public bool CompleteAttendedTransferCall(string extension, ConnectionMethod route)
            => Call(s => s.CompleteAttendedTransferCallRouted(CompanyID, extension, route));

        public bool CancelAttendedTransferCall(string extension)
            => Call(s => s.CancelAttendedTransferCall(CompanyID, extension));

        public bool CancelAttendedTransferCall(string extension, ConnectionMethod route)
            => Call(s => s.CancelAttendedTransferCallRouted(CompanyID, extension, route));

        public bool HangupCall(string channel) => Call(s => s.HangupCall(CompanyID, channel));

        public bool HangupCall(string channel, ConnectionMethod route) => Call(s => s.HangupCallRouted(CompanyID, channel, route));

        public bool BridgeChannels(string channelA, string channelB) => Call(s => s.BridgeCalls(CompanyID, channelA, channelB));

        public bool TakeCall(string channel, string extension) => Call(s => s.TakeCall(CompanyID, channel, extension));

        public bool TakeCallByAutoAnswer(string channel, string extension, bool autoAnswer)
            => Call(s => s.TakeCallByAutoAnswer(CompanyID, channel, extension, autoAnswer));

        /// <summary>
        /// One flag chooses between two endpoints: SetDND(ext, false) calls RemoveDND rather than
        /// sending false. SetPause and SetNOC below work the same way.
        /// </summary>
        public bool SetDND(string extension, bool dnd)
            => Call(s => dnd ? s.SetDND(CompanyID, extension) : s.RemoveDND(CompanyID, extension));

        public bool SetPause(string extension, bool pause)
            => Call(s => pause ? s.SetPause(CompanyID, extension) : s.RemovePause(CompanyID, extension));

        public bool SetNOC(string extension, bool noc)
            => Call(s => noc ? s.SetNOC(CompanyID, extension) : s.RemoveNOC(CompanyID, extension));

        public bool SetCallForward(string extension, string callForwardExtension)
            => Call(s => s.SetCallForward(CompanyID, extension, callForwardExtension));

        public bool RemoveCallForward(string extension) => Call(s => s.RemoveCallForward(CompanyID, extension));

        public bool SetDualCall(string extension, string dualExtension) => Call(s => s.SetDualCall(CompanyID, extension, dualExtension));

        public bool RemoveDualCall(string extension) => Call(s => s.RemoveDualCall(CompanyID, extension));

        public bool AddMemberToQueue(string queue, string extension, int priority)
            => Call(s => s.AddMemberToQueue(CompanyID, queue, extension, priority));

        /// <summary>
        /// The fifth argument to the linear-queue call is always passed as null.
        /// </summary>
        public bool AddMemberToLinearQueue(string queue, string extension, int position)
            => Call(s => s.AddMemberToLinearQueue(CompanyID, queue, extension, position, null));

        public bool RemoveMemberFromQueue(string queue, string iface) => Call(s => s.RemoveMemberFromQueue(CompanyID, queue, iface));

        /// <summary>
        /// Uses the companyID argument, not the CompanyID property.
        /// </summary>
        public string GetExtensionIP(int companyID, string extension) => Call(s => s.GetExtensionIP(companyID, extension));

        public ConnectionMethod GetConnectionMethodToPhone(string extension, string ip)
            => (ConnectionMethod)Call(s => s.GetConnectionMethodToPhone(CompanyID, extension, ip));

        /// <summary>
        /// The void service call is wrapped in a lambda that returns true so it fits Call&lt;T&gt;.
        /// The result is discarded, so a failure is only logged.
        /// </summary>
        public void LogActionOverPhone(int companyID, string action, string from, string to, string fromDescription, string toDescription)
            => Call(s => { s.LogActionOverPhone(companyID, action, from, to, fromDescription, toDescription); return true; });

        /// <summary>
        /// Only releases the reference; the service object itself is not closed here.
        /// </summary>
        public void Dispose() => _service = null;
    }
}
