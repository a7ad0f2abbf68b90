/*
 * Wraps each Asterisk telephony operation as an async call on one shared RestClient. Every method
 * builds a body dictionary that always holds the company number plus that operation's fields,
 * picks an HTTP verb, and passes the body, its own name via nameof and any trailing values to
 * SendRequest. It then awaits a RestResponse typed bool, string or int. Credentials and tokens are
 * forwarded to the same RestClient that sends every request, so set them before the calls that
 * rely on them.
 */
using AsteriskService.Services.DTO;
using IxtaVia.Client.Base;
using IxtaVia.Client.Interfaces;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace IxtaVia.Client.AsteriskService
{
    /// <summary>
    /// Each call method returns the awaited RestResponse from SendRequest unchanged, so failures
    /// reach the caller exactly as RestClient reports them.
    /// </summary>
    public class AsteriskRestClient : IAsteriskRestClient, IDisposable
    {
        /// <summary>
        /// The shared transport for every request and the holder of any credentials or token set
        /// through this class; it is injected once and never replaced.
        /// </summary>
        private readonly RestClient restClient;

        /// <summary>
        /// Returns the same fixed relative path on every read, ending in a slash.
        /// </summary>
        public string DefaultServiceAddress => "api/AsteriskService/v2/";

        /// <summary>
        /// Rejects a null RestClient at construction, so no later method needs its own null check
        /// on the field.
        /// </summary>
        public AsteriskRestClient(RestClient restClient)
        {
            this.restClient = restClient ?? throw new ArgumentNullException();
        }

        /// <summary>
        /// Passes the user and password straight to the shared RestClient; requests made afterwards
        /// go through that same client.
        /// </summary>
        public void SetCredentials(string user, string password)
        {
            restClient.SetCredentials(user, password);
        }

        /// <summary>
        /// Token counterpart of SetCredentials, also forwarded unchanged to the shared RestClient.
        /// </summary>
        public void SetToken(string token)
        {
            restClient.SetToken(token);
        }

        /// <summary>
        /// Turns DND on with PUT. The extension goes to SendRequest as the trailing value after the
        /// operation name, and only the company travels in the body. nameof ties the operation name
        /// to this method's name, so renaming the method changes the string that is sent.
        /// </summary>
        public async Task<RestResponse<bool>> SetDND(int company, string extension) => await restClient
            .SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Put,
             restClient.CreateBody(
                new Dictionary<string, object>()
                {
                    { "company", company },
                }
            )
            , nameof(SetDND), extension);

        /// <summary>
        /// Places a call with POST. All five values go in the body and null is passed as the
        /// trailing value. The descriptions are sent as given alongside the from and to numbers.
        /// </summary>
        public async Task<RestResponse<bool>> MakeCall(int company, string from, string to, string fromDescription, string toDescription)
             => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Post, restClient
             .CreateBody(new Dictionary<string, object>()
             {
                    { "company", company },
                    { "from", from },
                    { "to", to },
                    { "fromDescription", fromDescription },
                    { "toDescription", toDescription },
             })
             , nameof(MakeCall), null);

        /// <summary>
        /// Uses POST rather than PUT, and wraps the mobile number in an explicit one-element object
        /// array where the other methods pass a bare value.
        /// </summary>
        public async Task<RestResponse<bool>> SetOutGoingCallerId(int company, string mobileNumber, string outGoingCallerId)
            => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Post, restClient
            .CreateBody(new Dictionary<string, object>()
            {
                { "outGoingCallerId", outGoingCallerId },
                { "company", company },
            })
            , nameof(SetOutGoingCallerId), new object[] { mobileNumber });

        /// <summary>
        /// The queue name is the trailing value, while the extension and its priority go in the
        /// body alongside the company.
        /// </summary>
        public async Task<RestResponse<bool>> AddMemberToQueue(int company, string queue, string extension, int priority)
         => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Post, restClient
         .CreateBody(new Dictionary<string, object>()
        {
                { "extension", extension },
                { "priority", priority },
                { "company", company },
        })
         , nameof(AddMemberToQueue), queue);


        /// <summary>
        /// DELETE counterpart of AddMemberToQueue. It identifies the member by iface instead of
        /// extension, sent under the literal key "iface".
        /// </summary>
        public async Task<RestResponse<bool>> RemoveMemberFromQueue(int company, string queue, string iface)
         => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Delete, restClient
         .CreateBody(new Dictionary<string, object>()
        {
                { "company", company },
                { "iface", iface }
        })
          , nameof(RemoveMemberFromQueue), queue);

        public async Task<RestResponse<bool>> RemoveDND(int company, string extension)
           => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Delete, restClient
           .CreateBody(new Dictionary<string, object>()
           {
                    { "company", company },
           })
           , nameof(RemoveDND), extension);

        /// <summary>
        /// Pause follows the same pairing as DND: PUT here to set it and DELETE in RemovePause.
        /// Both pass the extension as the trailing value and carry only the company in the body.
        /// </summary>
        public async Task<RestResponse<bool>> SetPause(int company, string extension)
            => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Put, restClient
            .CreateBody(new Dictionary<string, object>()
           {
                    { "company", company },
           })
           , nameof(SetPause), extension);

        public async Task<RestResponse<bool>> RemovePause(int company, string extension)
            => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Delete, restClient
            .CreateBody(new Dictionary<string, object>()
           {
                    { "company", company },
           })
           , nameof(RemovePause), extension);

        /// <summary>
        /// The forwarding target goes in the body as callForwardExtension. RemoveCallForward clears
        /// it with DELETE and needs only the company.
        /// </summary>
        public async Task<RestResponse<bool>> SetCallForward(int company, string extension, string callForwardExtension)
            => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Put, restClient
        .CreateBody(new Dictionary<string, object>()
        {
                    { "company", company },
                    { "callForwardExtension", callForwardExtension }
        })
           , nameof(SetCallForward)
           , extension);

        public async Task<RestResponse<bool>> RemoveCallForward(int company, string extension)
            => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Delete, restClient
            .CreateBody(new Dictionary<string, object>()
            {
                    { "company", company },
            })
           , nameof(RemoveCallForward)
           , extension);

        /// <summary>
        /// The isRemoved flag is sent in the body with the rest, so this one call records both a
        /// set and a removal. employeeID and scheduleID are passed through as given.
        /// </summary>
        public async Task<RestResponse<bool>> LogCallForwardPBX(int company, int employeeID, string extension, string callForwardExtension, int scheduleID, bool isRemoved)
            => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Post, restClient
            .CreateBody(new Dictionary<string, object>()
        {
            { "company", company },
            { "employeeID", employeeID},
            { "extension", extension },
            { "callForwardExtension", callForwardExtension },
            { "scheduleID", scheduleID },
            { "isRemoved", isRemoved }
        })
           , nameof(LogCallForwardPBX), null);

        /// <summary>
        /// Dual call uses the same PUT/DELETE pairing as DND, pause and call forward; the partner
        /// extension travels in the body as dualExtension.
        /// </summary>
        public async Task<RestResponse<bool>> SetDualCall(int company, string extension, string dualExtension)
            => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Put, restClient
            .CreateBody(new Dictionary<string, object>()
            {
                    { "company", company },
                    { "dualExtension", dualExtension },
            })
           , nameof(SetDualCall), extension);

        public async Task<RestResponse<bool>> RemoveDualCall(int company, string extension)
            => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Delete, restClient
            .CreateBody(new Dictionary<string, object>()
            {
                    { "company", company },
            })
            , nameof(RemoveDualCall), extension);

        /// <summary>
        /// NOC follows the same PUT/DELETE pattern, with only the company in the body.
        /// </summary>
        public async Task<RestResponse<bool>> SetNOC(int company, string extension)
           => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Put, restClient
           .CreateBody(new Dictionary<string, object>()
           {
                    { "company", company },
           })
           , nameof(SetNOC), extension);

        public async Task<RestResponse<bool>> RemoveNOC(int company, string extension)
          => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Delete, restClient
          .CreateBody(new Dictionary<string, object>()
          {
                    { "company", company },
          })
        , nameof(RemoveNOC), extension);

        /// <summary>
        /// Typed RestResponse&lt;string&gt; rather than bool, so the caller receives text back
        /// instead of a success flag.
        /// </summary>
        public async Task<RestResponse<string>> ReloadExtension(int company, string extension)
            => await restClient.SendRequest<RestResponse<string>, IAsteriskRestClient>(HttpMethod.Post, restClient
            .CreateBody(new Dictionary<string, object>()
            {
                    { "company", company },
            })
            , nameof(ReloadExtension), extension);

        /// <summary>
        /// priority is nullable but is added to the body even when null, so the "priority" key is
        /// always present. As in AddMemberToQueue, the queue is the trailing value.
        /// </summary>
        public async Task<RestResponse<bool>> AddMemberToLinearQueue(int company, string queue, string extension, int position, int? priority)
            => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Post, restClient
            .CreateBody(new Dictionary<string, object>()
            {
                    { "company", company },
                    { "extension", extension },
                    { "position", position },
                    { "priority", priority },
            })
            , nameof(AddMemberToLinearQueue), queue);

        /// <summary>
        /// Passes two trailing values, extension then leg, in that order. Example:
        /// ToggleSwitchLeg(5, "201", "B") sends the body {company: 5} with "201" and then "B" after
        /// the operation name.
        /// </summary>
        public async Task<RestResponse<string>> ToggleSwitchLeg(int company, string extension, string leg)
            => await restClient.SendRequest<RestResponse<string>, IAsteriskRestClient>(HttpMethod.Post, restClient
            .CreateBody(new Dictionary<string, object>()
            {
                    { "company", company },
            })
            , nameof(ToggleSwitchLeg), extension, leg);

        /// <summary>
        /// Same shape as ToggleSwitchLeg, with the state as the second trailing value.
        /// </summary>
        public async Task<RestResponse<string>> SetSwitchBoxState(int company, string extension, string state)
            => await restClient.SendRequest<RestResponse<string>, IAsteriskRestClient>(HttpMethod.Post, restClient
            .CreateBody(new Dictionary<string, object>()
            {
                    { "company", company },
            })
            , nameof(SetSwitchBoxState), extension, state);

        /// <summary>
        /// Sent with POST like its setter, using only the extension as the trailing value; the
        /// state comes back as a string.
        /// </summary>
        public async Task<RestResponse<string>> GetSwitchBoxState(int company, string extension)
            => await restClient.SendRequest<RestResponse<string>, IAsteriskRestClient>(HttpMethod.Post, restClient
            .CreateBody(new Dictionary<string, object>()
            {
                    { "company", company },
            })
            , nameof(GetSwitchBoxState), extension);

        /// <summary>
        /// Both channel identifiers go in the body as channelA and channelB, and the trailing value
        /// is null.
        /// </summary>
        public async Task<RestResponse<bool>> BridgeCalls(int company, string channelA, string channelB)
            => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Post, restClient
            .CreateBody(new Dictionary<string, object>()
            {
                    { "company", company },
                    { "channelA", channelA },
                    { "channelB", channelB },
            })
          , nameof(BridgeCalls), null);

        /// <summary>
        /// callerid is sent in the body under the all-lowercase key "callerid".
        /// </summary>
        public async Task<RestResponse<bool>> TransferCall(int company, string channel, string extension, string callerid)
            => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Post, restClient
            .CreateBody(new Dictionary<string, object>()
            {
                    { "company", company },
                    { "channel", channel },
                    { "extension", extension },
                    { "callerid", callerid },
            })
            , nameof(TransferCall), null);

        /// <summary>
        /// Every method ending in Routed matches its plain counterpart in verb and keys, and adds
        /// only the ConnectionMethod route under "route". The enum value is handed to CreateBody as
        /// is.
        /// </summary>
        public async Task<RestResponse<bool>> TransferCallRouted(int company, string channel, string extension, string callerid, ConnectionMethod route)
            => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Post, restClient
            .CreateBody(new Dictionary<string, object>()
        {
            { "company", company },
            { "channel", channel },
            { "extension", extension },
            { "callerid", callerid },
            { "route", route },
        })
            , nameof(TransferCallRouted), null);

        /// <summary>
        /// TakeCallByAutoAnswer sends this same body plus an autoAnswer flag.
        /// </summary>
        public async Task<RestResponse<bool>> TakeCall(int company, string channel, string extension)
            => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Post, restClient
            .CreateBody(new Dictionary<string, object>()
        {
            { "company", company },
            { "channel", channel },
            { "extension", extension },
        })
        , nameof(TakeCall), null);

        public async Task<RestResponse<bool>> TakeCallByAutoAnswer(int company, string channel, string extension, bool autoAnswer)
            => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Post, restClient
            .CreateBody(new Dictionary<string, object>()
        {
            { "company", company },
            { "channel", channel },
            { "extension", extension },
            { "autoAnswer", autoAnswer },
        })
        , nameof(TakeCallByAutoAnswer), null);

        public async Task<RestResponse<bool>> MakeCallRouted(int company, string from, string to, string fromDescription, string toDescription, ConnectionMethod route)
            => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Post, restClient
            .CreateBody(new Dictionary<string, object>()
            {
            { "company", company },
            { "from", from },
            { "to", to },
            { "fromDescription", fromDescription },
            { "toDescription", toDescription },
            { "route", route }
            })
            , nameof(MakeCallRouted), null);

        /// <summary>
        /// Same body as MakeCall plus the knockOn flag, posted under its own operation name.
        /// </summary>
        public async Task<RestResponse<bool>> MakeKnockOnCall(int company, string from, string to, string fromDescription, string toDescription, bool knockOn)
            => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Post, restClient
            .CreateBody(new Dictionary<string, object>()
        {
            { "company", company },
            { "from", from },
            { "to", to },
            { "fromDescription", fromDescription },
            { "toDescription", toDescription },
            { "knockOn", knockOn }
        })
            , nameof(MakeKnockOnCall), null)
    ;

        /// <summary>
        /// Uses DELETE with the channel in the body, unlike the extension-based DELETE calls, which
        /// pass the extension as a trailing value.
        /// </summary>
        public async Task<RestResponse<bool>> HangupCall(int company, string channel)
            => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Delete, restClient
            .CreateBody(new Dictionary<string, object>()
            {
                   { "company", company },
                   { "channel", channel },
            })
            , nameof(HangupCall), null);

        public async Task<RestResponse<bool>> HangupCallRouted(int company, string channel, ConnectionMethod route)
            => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Delete, restClient
            .CreateBody(new Dictionary<string, object>()
            {
                   { "company", company },
                   { "channel", channel },
                   { "route", route },
            })
            , nameof(HangupCallRouted), null)
            ;

        /// <summary>
        /// Start, cancel and complete all use POST. Start identifies the call by channel and
        /// target, while cancel and complete identify it only by extension.
        /// </summary>
        public async Task<RestResponse<bool>> StartAttendedTransfer(int company, string channel, string to)
            => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Post, restClient
            .CreateBody(new Dictionary<string, object>()
        {
                    { "company", company },
                    { "channel", channel },
                    { "to", to }
        })
            , nameof(StartAttendedTransfer), null);

        public async Task<RestResponse<bool>> StartAttendedTransferRouted(int company, string channel, string to, ConnectionMethod route)
            => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Post, restClient
            .CreateBody(new Dictionary<string, object>()
        {
                    { "company", company },
                    { "channel", channel },
                    { "to", to },
                    { "route", route }
        })
            , nameof(StartAttendedTransferRouted), null);

        public async Task<RestResponse<bool>> CancelAttendedTransfer(int company, string extension)
            => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Post, restClient
            .CreateBody(new Dictionary<string, object>()
        {
                    { "company", company },
                    { "extension", extension },
        })
            , nameof(CancelAttendedTransfer), null);

        public async Task<RestResponse<bool>> CancelAttendedTransferRouted(int company, string extension, ConnectionMethod route)
            => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Post, restClient
            .CreateBody(new Dictionary<string, object>()
            {
                    { "company", company },
                    { "extension", extension },
                    { "route", route }
            })
            , nameof(CancelAttendedTransferRouted), null)
            ;

        public async Task<RestResponse<bool>> CompleteAttendedTransfer(int company, string extension)
            => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Post, restClient
            .CreateBody(new Dictionary<string, object>()
            {
                    { "company", company },
                    { "extension", extension },
            })
            , nameof(CompleteAttendedTransfer), null);

        public async Task<RestResponse<bool>> CompleteAttendedTransferRouted(int company, string extension, ConnectionMethod route)
            => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Post, restClient
            .CreateBody(new Dictionary<string, object>()
            {
                    { "company", company },
                    { "extension", extension },
                    { "route", route },
            })
            , nameof(CompleteAttendedTransferRouted), null)
            ;

        /// <summary>
        /// The only call typed RestResponse&lt;int&gt;; the extension and ip go in the body.
        /// </summary>
        public async Task<RestResponse<int>> GetConnectionMethodToPhone(int company, string extension, string ip)
            => await restClient.SendRequest<RestResponse<int>, IAsteriskRestClient>(HttpMethod.Post, restClient
            .CreateBody(new Dictionary<string, object>()
            {
                    { "company", company },
                    { "extension", extension },
                    { "ip", ip },
            })
            , nameof(GetConnectionMethodToPhone), null)
            ;

        /// <summary>
        /// The action string is sent verbatim under "action", with the same from, to and
        /// description keys that MakeCall uses.
        /// </summary>
        public async Task<RestResponse<bool>> LogActionOverPhone(int company, string action, string from, string to, string fromDescription, string toDescription)
            => await restClient.SendRequest<RestResponse<bool>, IAsteriskRestClient>(HttpMethod.Post, restClient
            .CreateBody(new Dictionary<string, object>()
            {
                    { "company", company },
                    { "action", action },
                    { "from", from },
                    { "to", to },
                    { "fromDescription", fromDescription },
                    { "toDescription", toDescription },
            })
            , nameof(LogActionOverPhone), null)
            ;

        /// <summary>
        /// Unlike GetSwitchBoxState, this puts the extension in the body, not in a trailing value.
        /// </summary>
        public async Task<RestResponse<string>> GetExtensionIp(int company, string extension)
            => await restClient.SendRequest<RestResponse<string>, IAsteriskRestClient>(HttpMethod.Post, restClient
            .CreateBody(new Dictionary<string, object>()
            {
                    { "company", company },
                    { "extension", extension },
            })
            , nameof(GetExtensionIp), null);

        /// <summary>
        /// Returns at once. The injected RestClient is not disposed, so its lifetime stays with
        /// whoever supplied it.
        /// </summary>
        public void Dispose()
        {
            return;
        }
    }
}
