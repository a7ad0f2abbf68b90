/*
 * Runs the automatic run programs once for each call on the logged-in employee's phones, using
 * begin and end events from the Asterisk callback, and also runs single programs on request. Start
 * registers CallEvent and EndEvent on the callback. CallEvent finds the employee's phone, raises
 * PhoneItemAvailable, and filters and orders the matching programs. It then records them under the
 * call's channel in _runOnChannel and starts each one without waiting for it. RunProgramAsync
 * fills tags into the program's texts, opens a URL, file, script or web request, and then may
 * switch DND or pause on; EndEvent or the program's own timer switches it off again. Dispose
 * removes the handlers and clears the channel map.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using AsteriskService.Services.Contracts.Callback;
using AsteriskService.Services.DTO.Events;
using BackendService.Contracts.Enums.RunProgramSettings;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Messaging;
using Helpers;
using Models;
using ViewModels.Events;
using ViewModels.Globals;
using ViewModels.Messages;

namespace ViewModels.Handlers
{
    /// <summary>
    /// Runs the automatic run programs on the calls of the logged-in employee's phones (once per call,
    /// when the call's direction and origin match the program's) and single programs by hand. A
    /// program may also set DND or pause on the phone: off again when the call ends or, with a timed
    /// expiration, after its seconds.
    /// </summary>
    public class RunProgramHandler : IRunProgramHandler
    {
        private readonly IDataContext _dataContext;
        private readonly BaseAsteriskCallback _callback;
        private readonly IGlobalProperty _globalProperty;
        /// <summary>
        /// Keyed by channel, this holds the programs started for that call. A channel already
        /// present blocks a second run, and EndEvent reads the list to know which statuses to
        /// switch off. An empty list also counts as a handled channel.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<RunProgram>> _runOnChannel = new ConcurrentDictionary<string, List<RunProgram>>();
        /// <summary>
        /// Set only when Start has registered both handlers. It keeps a second Start from adding
        /// them twice and lets Dispose remove only handlers that were added.
        /// </summary>
        private bool _started;

        public RunProgramHandler(IDataContext dataContext, BaseAsteriskCallback asteriskCallback, IGlobalProperty globalProperty)
        {
            _dataContext = dataContext;
            _callback = asteriskCallback;
            _globalProperty = globalProperty;
        }

        /// <summary>Raised when a call of the employee's phones begins or ends, with its parties.</summary>
        public event PhoneItemAvailableEventHandler PhoneItemAvailable;

        /// <summary>The programs the logged-in employee may run.</summary>
        public List<RunProgram> RunPrograms
        {
            get
            {
                // Each get builds and filters a fresh list. When no employee is logged in,
                // employee ID 0 is passed to the filter.
                var programs = _dataContext.RunPrograms.ToList();
                RunProgramHelper.FilterEmployeeTypeRunProgramsForCurrentUser(programs, _globalProperty.Employee?.ID ?? 0);
                return programs;
            }
        }

        public void Start()
        {
            // A repeated Start does nothing. Without a callback nothing is registered, so the
            // handler stays unstarted and Dispose skips the removal.
            if (_started || _callback == null) return;
            _callback.AddHandler<CallEvent>(CallEvent);
            _callback.AddHandler<EndEvent>(EndEvent);
            _started = true;
        }

        public void CallEvent(CallEvent obj)
        {
            var phone = OwnPhone(obj?.Extension);
            // The event is ignored when the extension is not one of the selected contact's phones,
            // when the channel is missing, or when this channel already ran its programs. The last
            // check makes repeated begin events for one call run the programs only once.
            if (phone == null || obj.Channel == null || _runOnChannel.ContainsKey(obj.Channel)) return;
            // A mobile phone is known by its mobile number, any other phone by its extension. The
            // name comes from the phone's parent when there is one.
            var ownNumber = phone.IsMobile ? phone.Mobile : phone.Extension;
            var ownName = phone.TryGetParent?.Name ?? phone.Name;
            // Raised for every new channel before any program starts, even when no program
            // matches.
            Raise(PhoneItemOrigin.AsteriskCallBegin, obj.OtherName, obj.OtherNumber, obj.Extension, ownName, ownNumber);

            bool inbound = obj.Direction == CallDirection.Inbound;
            // The call counts as internal when the other number is the extension, or the mobile
            // number of a mobile phone, of any non-custom phone in the data context. For example,
            // an other number equal to a colleague's extension gives internal; an outside number
            // gives external.
            bool internalCall = _dataContext.PhoneItems.Any(p => !p.IsCustomPhone && (p.Extension == obj.OtherNumber || p.IsMobile && p.Mobile == obj.OtherNumber));
            // First the programs filtered for this extension, the locations and the employee, then
            // only the automatic ones that fit the call's direction and origin, in ascending
            // Order.
            var programs = RunProgramHelper.FilterRunPrograms(_dataContext.RunPrograms, obj.Extension, _dataContext.Locations, _globalProperty.Employee?.ID ?? 0)
                .Where(r => r.IsAutomatic && Matches(r, inbound, internalCall))
                .OrderBy(r => r.Order)
                .ToList();
            // Stored before the programs start, so an EndEvent that comes while they run still
            // finds the list.
            _runOnChannel[obj.Channel] = programs;
            // This returns as soon as every program has been started; it does not wait for them to
            // finish.
            RunAllPrograms(programs, obj.OtherNumber, obj.OtherName, ownNumber, ownName, obj.Extension, obj.OtherVariables);
        }

        /// <summary>True when a program for calls of the given direction and origin runs on this call.</summary>
        public static bool Matches(RunProgram program, bool inbound, bool internalCall)
        {
            // Both matches either way. For example, a program for Incoming and External calls runs
            // on an inbound call from an outside number, but not on an outbound one or on an
            // internal one.
            bool direction = program.PhoneEventDirectionType == PhoneEventDirectionType.Both
                || program.PhoneEventDirectionType == (inbound ? PhoneEventDirectionType.Incoming : PhoneEventDirectionType.Outgoing);
            bool origin = program.PhoneEventOriginType == PhoneEventOriginType.Both
                || program.PhoneEventOriginType == (internalCall ? PhoneEventOriginType.Internal : PhoneEventOriginType.External);
            return direction && origin;
        }

        public void EndEvent(EndEvent obj)
        {
            // TryRemove lets only channels recorded by CallEvent end, and only once; a second end
            // event for the same channel finds nothing and returns.
            if (obj?.Channel == null || !_runOnChannel.TryRemove(obj.Channel, out var programs)) return;
            // The end notice carries only the extension, as the own phone; the other party fields
            // stay null.
            Raise(PhoneItemOrigin.AsteriskCallEnd, null, null, null, null, obj.Extension);
            var phone = OwnPhone(obj.Extension);
            // Programs with timed expiration are skipped, because RunProgramAsync switches their
            // status off after its delay. With no phone found, SetPhoneStatus does nothing.
            foreach (var program in programs.Where(p => !p.UseTimedExpiration))
                SetPhoneStatus(program.PhoneStatusType, phone, false);
        }

        public IPhoneItem GetPhoneFromContact(IContactNode contact, string extension)
        {
            // A phone matches on its extension or, for a mobile phone, on its mobile number. A
            // null contact gives null.
            return contact?.PhonesAllMine.FirstOrDefault(p => p.Extension == extension || p.IsMobile && p.Mobile == extension);
        }

        public void RunAllPrograms(IEnumerable<RunProgram> runPrograms, string otherNumber, string otherName, string ownNumber, string ownName, string callerId, Dictionary<string, string> variables)
        {
            // Programs are not awaited one by one, so they run side by side and only start in
            // Order. A faulted task is logged by the continuation, so one failing program neither
            // stops the others nor goes unobserved.
            foreach (var program in runPrograms)
                RunProgramAsync(program, otherNumber, otherName, ownNumber, ownName, callerId, variables)
                    .ContinueWith(t => Logger.LogError(t.Exception, $"Run program {program.Name}"), TaskContinuationOptions.OnlyOnFaulted);
        }

        public async Task RunProgramAsync(RunProgram runProgram, string otherNumber, string otherName, string ownNumber, string ownName, string callerId, Dictionary<string, string> variables)
        {
            // The call's variables go onto the global property before any tag replacement, so
            // ReplaceTags can use them.
            _globalProperty.SetVariables = variables;
            // Own tags are replaced first, then ReplaceTags fills in the other party, caller ID
            // and the current time; null or empty text is returned unchanged. For example,
            // "n=<%OwnNumber%>" with own number 201 becomes "n=201", and a null own number becomes
            // an empty string.
            string Tags(string text) => string.IsNullOrEmpty(text) ? text
                : _globalProperty.ReplaceTags(text.Replace("<%OwnNumber%>", ownNumber ?? "").Replace("<%OwnName%>", ownName ?? ""), otherNumber, otherName, callerId, DateTime.Now);

            var uri = Tags(runProgram.Uri);
            var parameter = Tags(runProgram.Parameter);
            switch (runProgram.ProgramType)
            {
                // The first matching case wins. URL programs set to the internal browser open
                // through a message to the window; all other URL programs are passed to the shell.
                case ProgramType.Url when runProgram.UrlAction == UrlExecutionType.WithInternalBrowser:
                    Messenger.Default.Send(new OpenUrlViewInProgramMessage(uri));
                    break;
                case ProgramType.Url:
                    Process.Start(uri);
                    break;
                case ProgramType.File:
                    // Files are started through the shell, with the parameter as arguments, or
                    // none when it is null.
                    Process.Start(new ProcessStartInfo(uri, parameter ?? "") { UseShellExecute = true });
                    break;
                case ProgramType.Script:
                    // Scripts run hidden through cmd /c, with the Uri and parameter joined by a
                    // space and trimmed. For example, Uri "run.bat" with an empty parameter gives
                    // "/c run.bat".
                    Process.Start(new ProcessStartInfo("cmd.exe", "/c " + $"{uri} {parameter}".Trim()) { UseShellExecute = false, CreateNoWindow = true });
                    break;
                case ProgramType.WebRequest:
                    // Header and body get the same tag replacement. When no method is set, Get is
                    // used, while the log line below prints the method as configured.
                    var request = new WebRequestInfo(uri, Tags(runProgram.WebRequestHeader), Tags(runProgram.WebRequestBody), runProgram.WebRequestMethodType ?? WebRequestMethodType.Get);
                    var result = await _globalProperty.RunConfiguredWebRequestAsync(request);
                    Logger.LogInfo($"Run program {runProgram.Name}: {runProgram.WebRequestMethodType} {uri} -> {(int)result.StatusCode}");
                    break;
            }

            // The own number is a mobile number for mobile phones; GetPhoneFromContact matches
            // that too, so the same phone is found again.
            var phone = OwnPhone(ownNumber);
            // A status is switched off later only if it was actually set here. A timed program
            // waits its seconds, with negative values taken as 0, so 30 switches the status off
            // after 30 seconds.
            if (SetPhoneStatus(runProgram.PhoneStatusType, phone, true) && runProgram.UseTimedExpiration)
            {
                await Task.Delay(TimeSpan.FromSeconds(Math.Max(0, runProgram.TimedExpirationSec)));
                SetPhoneStatus(runProgram.PhoneStatusType, phone, false);
            }
        }

        private static bool SetPhoneStatus(PhoneStatusType? status, IPhoneItem phone, bool on)
        {
            // False means nothing was set: there is no phone, no status, or the status is None.
            if (phone == null || status == null || status == PhoneStatusType.None) return false;
            // The phone control is resolved from the service locator on each call.
            var phoneControl = ServiceLocator.Current.GetInstance<IGlobalPhoneControl>();
            // DoNotDisturb sets DND. Any other status that gets this far sets pause.
            return status == PhoneStatusType.DoNotDisturb ? phoneControl.SetDnd(on, phone) : phoneControl.SetPause(on, phone);
        }

        /// <summary>The phone of the logged-in employee with this number, or null.</summary>
        private IPhoneItem OwnPhone(string number) =>
            number == null ? null : GetPhoneFromContact(_globalProperty.SelectedContact, number);

        private void Raise(PhoneItemOrigin origin, string callerName, string callerPhone, string callerId, string ownName, string ownPhone)
        {
            PhoneItemAvailable?.Invoke(this, new PhoneItemAvailableEventArgs
            {
                Origin = origin, CallerName = callerName, CallerPhone = callerPhone, CallerId = callerId, OwnName = ownName, OwnPhone = ownPhone
            });
        }

        /// <summary>
        /// Handlers are removed only when Start added them. After the map is cleared, end events
        /// for calls still open find no entry, so they switch nothing off.
        /// </summary>
        public void Dispose()
        {
            if (_started)
            {
                _callback.RemoveHandler<CallEvent>(CallEvent);
                _callback.RemoveHandler<EndEvent>(EndEvent);
                _started = false;
            }
            _runOnChannel.Clear();
        }
    }
}
