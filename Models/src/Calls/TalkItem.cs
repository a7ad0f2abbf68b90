/*
 * Models one call on a phone from the CallEvent that announced it. The event stays the source of
 * the channel, numbers, direction and type, while the other party's name and channel and the two
 * hold flags can change later. The constructor registers the call under its channel in the data
 * context's TalkItemDictionary and adds it to its phone. A change to either hold flag re-raises
 * CallStatus and tells the phone.
 */
using System;
using System.Collections.Generic;
using AsteriskService.Services.DTO.Events;
using GalaSoft.MvvmLight;
using Models.Tree.Interfaces;

namespace Models.Tree
{
    /// <summary>A call on a phone, made from a CallEvent; it enters the live call list and its phone when made.</summary>
    public class TalkItem : ObservableObject, ITalkItem
    {
        private readonly CallEvent _event;
        private bool _onHold, _onMusicHold;
        private string _otherName, _otherChannel;

        public TalkItem(CallEvent callEvent, IPhoneItem parent, IDataContext dataContext)
        {
            _event = callEvent;
            _otherName = callEvent.OtherName;
            _otherChannel = callEvent.OtherChannel;
            Parent = parent;
            // An event without variables gets an empty dictionary, so readers can look keys up
            // without a null check.
            Variables = callEvent.OtherVariables ?? new Dictionary<string, string>();
            StartTime = callEvent.StartTime.Kind == DateTimeKind.Utc ? callEvent.StartTime.ToLocalTime() : callEvent.StartTime;
            // A later call on the same channel replaces this entry; a null channel is skipped
            // because a ConcurrentDictionary key cannot be null.
            if (callEvent.Channel != null) dataContext.TalkItemDictionary[callEvent.Channel] = this;
            parent.AddTalkItem(this);
        }

        public string Channel => _event.Channel;
        public string Number => _event.Extension;
        public string OtherNumber => _event.OtherNumber;
        public CallDirection CallDirection => _event.Direction;
        public SpeakingEnum CallType => _event.CallType;
        public DateTime StartTime { get; }
        public TimeSpan Duration => DateTime.Now - StartTime;
        public Dictionary<string, string> Variables { get; }
        public List<ICallerHistory> CallerHistories { get; set; } = new List<ICallerHistory>();
        public IPhoneItem Parent { get; }

        public string OtherChannel { get => _otherChannel; set => Set(ref _otherChannel, value); }
        public string OtherName { get => _otherName; set => Set(ref _otherName, value); }
        public bool OnHold { get => _onHold; set { if (Set(ref _onHold, value)) RaiseStatus(); } }
        public bool OnMusicHold { get => _onMusicHold; set { if (Set(ref _onMusicHold, value)) RaiseStatus(); } }

        /// <summary>Alerting while it rings, OutgoingCall while it is dialled, Answer when talking, Hold when held.</summary>
        public EnumCallStatus CallStatus
        {
            get
            {
                // Ringing and dialling win over the hold flags: an Incoming call reads Alerting
                // even while held, and any other type reads Hold if either flag is set, else
                // Answer.
                switch (_event.CallType)
                {
                    case SpeakingEnum.Incoming: return EnumCallStatus.Alerting;
                    case SpeakingEnum.Outgoing: return EnumCallStatus.OutgoingCall;
                    default: return _onHold || _onMusicHold ? EnumCallStatus.Hold : EnumCallStatus.Answer;
                }
            }
        }

        public void RaiseDuration() => RaisePropertyChanged(nameof(Duration));

        private void RaiseStatus()
        {
            RaisePropertyChanged(nameof(CallStatus));
            Parent?.RaiseTalkItem();
        }
    }
}
