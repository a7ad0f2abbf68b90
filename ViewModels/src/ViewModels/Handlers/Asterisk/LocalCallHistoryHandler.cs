/*
 * Keeps local call records for the company's own phones from the callback's call events, so recent
 * calls appear in DataContext.LocalCallHistory. Start subscribes to call and end events, and
 * Dispose removes both subscriptions. The first call event of a channel on an own phone adds an
 * unanswered record to the history and tracks it in _running. A talking event marks it answered
 * and stamps the answer time once. The end event drops the channel from _running, sets the end
 * time and, for answered calls, the duration. UpdateListFromDate prunes old records but keeps
 * those still running.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using AsteriskService.Services.Contracts.Callback;
using AsteriskService.Services.DTO.Events;
using Communicator.Services.DTO;
using Models;
using ViewModels.Globals;

namespace ViewModels.Handlers.Asterisk
{
    /// <summary>
    /// Records the calls of the company's own phones as the Asterisk events report them, as call
    /// records in DataContext.LocalCallHistory, so recent calls are known before the server's call
    /// records hold them.
    /// </summary>
    public class LocalCallHistoryHandler : IHandler
    {
        private const string Answered = "ANSWERED";
        private const string NoAnswer = "NO ANSWER";
        private readonly IDataContext _dataContext;
        private readonly BaseAsteriskCallback _callback;
        private readonly IGlobalProperty _globalProperty;
        /// <summary>
        /// Keyed by channel, so every event of one channel updates the same record. An entry lives
        /// from the first call event to the end event.
        /// </summary>
        private readonly ConcurrentDictionary<string, (CDR Cdr, DateTime? AnsweredAt)> _running = new ConcurrentDictionary<string, (CDR, DateTime?)>();

        public LocalCallHistoryHandler(IDataContext dataContext, BaseAsteriskCallback callback, IGlobalProperty globalProperty)
        {
            _dataContext = dataContext;
            _callback = callback;
            _globalProperty = globalProperty;
        }

        public void Start()
        {
            _callback.AddHandler<CallEvent>(OnCallEvent);
            _callback.AddHandler<EndEvent>(OnEndEvent);
        }

        /// <summary>Forgets the finished calls that started before the given (local) time.</summary>
        public void UpdateListFromDate(DateTime from)
        {
            // Records of calls still running are kept whatever their start time.
            var running = _running.Values.Select(r => r.Cdr).ToList();
            _dataContext.LocalCallHistory.RemoveAll(h => h.Starttime < from && !running.Contains(h.DTO));
        }

        private void OnCallEvent(CallEvent e)
        {
            // Events without a channel, or on extensions that are not the company's own phones,
            // are ignored.
            if (e?.Channel == null || !IsOwnPhone(e.Extension)) return;
            var entry = _running.GetOrAdd(e.Channel, _ => (NewRecord(e), null));
            // Only the first talking event stamps the answer time; later ones keep it, so the
            // duration counts from the first answer.
            if (e.CallType == SpeakingEnum.Talking && entry.AnsweredAt == null)
            {
                entry.Cdr.Status = Answered;
                // The tuple is a value, so the new answer time must be written back into the
                // dictionary.
                _running[e.Channel] = (entry.Cdr, DateTime.UtcNow);
            }
        }

        private CDR NewRecord(CallEvent e)
        {
            // For an inbound call from 5551234 to extension 201, Src is 5551234 and Dst is 201;
            // for an outbound call the two swap and the other party's name goes to DstName.
            bool inbound = e.Direction == CallDirection.Inbound;
            var cdr = new CDR
            {
                CompanyID = e.CompanyID,
                Src = inbound ? e.OtherNumber : e.Extension,
                SrcName = inbound ? e.OtherName : null,
                Dst = inbound ? e.Extension : e.OtherNumber,
                DstName = inbound ? null : e.OtherName,
                Starttime = e.StartTime == default ? DateTime.UtcNow : e.StartTime.ToUniversalTime(),
                Status = NoAnswer
            };
            // True when the user lacks access to the ChangeHideCLIFromAnonymous function, and it
            // is passed on to the history record.
            bool hideNumber = !_globalProperty.HaveAccess(Functions.ChangeHideCLIFromAnonymous);
            _dataContext.LocalCallHistory.Add(new CallerHistory(cdr, null, _dataContext, hideNumber));
            return cdr;
        }

        private void OnEndEvent(EndEvent e)
        {
            // An end event for an unknown or already ended channel is ignored.
            if (e?.Channel == null || !_running.TryRemove(e.Channel, out var entry)) return;
            entry.Cdr.Endtime = DateTime.UtcNow;
            if (entry.AnsweredAt.HasValue)
                entry.Cdr.Duration = (int)(entry.Cdr.Endtime.Value - entry.AnsweredAt.Value).TotalSeconds;
        }

        private bool IsOwnPhone(string extension) =>
            extension != null && _dataContext.PhoneItems.Any(p => !p.IsCustomPhone && (p.Extension == extension || p.IsMobile && p.Mobile == extension));

        public void Dispose()
        {
            _callback.RemoveHandler<CallEvent>(OnCallEvent);
            _callback.RemoveHandler<EndEvent>(OnEndEvent);
            // Calls still running keep their records in the history, without an end time.
            _running.Clear();
        }
    }
}
