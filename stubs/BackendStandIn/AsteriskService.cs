// Stand-in for the back end's Asterisk service, which commands the phone exchange: phones,
// queues and calls live in memory; each call-control operation changes them and publishes the
// exchange's events to the callbacks subscribed to the company.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using AsteriskService.Services.Contracts;
using AsteriskService.Services.Contracts.Callback;
using AsteriskService.Services.DTO;
using AsteriskService.Services.DTO.Events;
using BackendService.Contracts.States;

namespace BackendStandIn
{
    public partial class BackendServices : IAsteriskService
    {
        /// <summary>One leg of a call: the channel of Extension (null for an outside party) talking to Peer.</summary>
        private class Leg
        {
            public int CompanyID;
            public string Channel, Extension, Number, Name;
            public Leg Peer;
            public SpeakingEnum Stage;
            public CallDirection Direction;
            public DateTime Start = DateTime.UtcNow;
            public bool OnHold;
            public string Queue;
        }

        private readonly List<Leg> legs = new List<Leg>();
        /// <summary>Attended transfers under way, by the transferring extension: (the held leg, the consultation leg).</summary>
        private readonly Dictionary<string, Tuple<Leg, Leg>> consultations = new Dictionary<string, Tuple<Leg, Leg>>();
        public readonly List<string> ActionLog = new List<string>();

        /// <summary>Subscribes the caller and sends it the company's whole state, framed by ClearStateEvent and CompleteStateEndEvent.</summary>
        void IAsteriskService.SubscribeToCompany(int companyID)
        {
            _ = Me;
            AddSubscriber(companyID);
            var events = new List<AsteriskEvent> { new ClearStateEvent() };
            lock (Store.Gate)
            {
                foreach (Extension e in Store.Extensions.Where(e => e.CompanyID == companyID))
                {
                    events.Add(new PeerStateEvent { Extension = e.Number, State = PeerState.Registered, IpAddress = e.Ip });
                    if (e.Dnd) events.Add(new DNDOnEvent { Extension = e.Number });
                    if (e.Noc) events.Add(new NOCOnEvent { Extension = e.Number });
                    if (e.Pause) events.Add(new PauseOnEvent { Extension = e.Number });
                    if (e.Forward != null) events.Add(new CfwdOnEvent { Extension = e.Number, Value = e.Forward });
                    if (e.Dual != null) events.Add(new DualOnEvent { Extension = e.Number, Value = e.Dual });
                }
                events.AddRange(Store.QueueMembers.Where(m => m.CompanyID == companyID).Select(m => Member<QueueMemberAddedEvent>(m)));
                foreach (Leg leg in Legs(companyID))
                    events.Add(leg.Queue != null ? Waiting(leg) : leg.Extension != null ? (AsteriskEvent)Call(leg) : null);
                events.AddRange(Store.Queues.Where(q => q.CompanyID == companyID).Select(q => Status(q.Extension.ToString())));
            }
            events.Add(new CompleteStateEndEvent());
            events.RemoveAll(e => e == null);
            events.ForEach(e => e.CompanyID = companyID);
            Send(Caller<IAsteriskCallback>(), c => c.PublishEvents(events));
        }

        public void UnsubscribeCompany(int companyID)
        {
            RemoveSubscriber(companyID);
        }

        private void Publish(int companyID, params AsteriskEvent[] events)
        {
            var list = events.Where(e => e != null).ToList();
            list.ForEach(e => e.CompanyID = companyID);
            Publish<IAsteriskCallback>(companyID, c => c.PublishEvents(list));
        }

        /// <summary>Changes a feature of a known extension and publishes the event that tells of it.</summary>
        private bool Feature(int companyID, string extension, Action<Extension> change, ExtensionEvent e)
        {
            Extension phone = Store.Extension(companyID, extension);
            if (phone == null)
                return false;
            lock (Store.Gate)
                change(phone);
            e.Extension = extension;
            Publish(companyID, e);
            return true;
        }

        public bool SetDND(int companyID, string extension) => Feature(companyID, extension, p => p.Dnd = true, new DNDOnEvent());
        public bool RemoveDND(int companyID, string extension) => Feature(companyID, extension, p => p.Dnd = false, new DNDOffEvent());
        public bool SetNOC(int companyID, string extension) => Feature(companyID, extension, p => p.Noc = true, new NOCOnEvent());
        public bool RemoveNOC(int companyID, string extension) => Feature(companyID, extension, p => p.Noc = false, new NOCOffEvent());
        public bool SetPause(int companyID, string extension) => Pause(companyID, extension, true);
        public bool RemovePause(int companyID, string extension) => Pause(companyID, extension, false);
        public bool SetDualCall(int companyID, string extension, string dualExtension) => Feature(companyID, extension, p => p.Dual = dualExtension, new DualOnEvent { Value = dualExtension });
        public bool RemoveDualCall(int companyID, string extension) => Feature(companyID, extension, p => p.Dual = null, new DualOffEvent());
        public bool SetCallForward(int companyID, string extension, string callForwardExtension) => Feature(companyID, extension, p => p.Forward = callForwardExtension, new CfwdOnEvent { Value = callForwardExtension });
        public bool RemoveCallForward(int companyID, string extension) => Feature(companyID, extension, p => p.Forward = null, new CfwdOffEvent());

        /// <summary>Pauses the extension in every queue it serves.</summary>
        private bool Pause(int companyID, string extension, bool paused)
        {
            List<QueueMember> members;
            lock (Store.Gate)
            {
                members = Store.QueueMembers.Where(m => m.CompanyID == companyID && m.Extension == extension).ToList();
                members.ForEach(m => m.Paused = paused);
            }
            if (!Feature(companyID, extension, p => p.Pause = paused, paused ? new PauseOnEvent() : (ExtensionEvent)new PauseOffEvent()))
                return false;
            Publish(companyID, members.Select(m => (AsteriskEvent)Member<QueueMemberUpdatedEvent>(m)).ToArray());
            return true;
        }

        public bool LogCallForwardPBX(int companyID, int employeeID, string extension, string callForwardExtension, int scheduleID, bool isRemoved)
        {
            lock (ActionLog)
                ActionLog.Add($"{companyID} forward {extension} -> {callForwardExtension} by {employeeID} (schedule {scheduleID}){(isRemoved ? " removed" : "")}");
            return Store.Extension(companyID, extension) != null;
        }

        public void LogActionOverPhone(int companyID, string action, string from, string to, string fromDescription, string toDescription)
        {
            lock (ActionLog)
                ActionLog.Add($"{companyID} {action} {from} ({fromDescription}) -> {to} ({toDescription})");
        }

        public bool AddMemberToQueue(int companyID, string queue, string extension, int priority) => AddMember(companyID, queue, extension, null, priority);

        /// <summary>A linear queue rings its members in list order: the member goes in at position.</summary>
        public bool AddMemberToLinearQueue(int companyID, string queue, string extension, int position, int? priority) => AddMember(companyID, queue, extension, position, priority ?? position);

        private bool AddMember(int companyID, string queue, string extension, int? position, int penalty)
        {
            var q = Store.Queue(companyID, queue);
            if (q == null || Store.Extension(companyID, extension) == null)
                return false;
            var member = new QueueMember { CompanyID = companyID, Queue = q.Extension.ToString(), Extension = extension, Penalty = penalty, Paused = Store.Extension(companyID, extension).Pause };
            lock (Store.Gate)
            {
                if (Store.QueueMembers.Any(m => m.CompanyID == companyID && m.Queue == member.Queue && m.Extension == extension))
                    return false;
                var same = Store.QueueMembers.Where(m => m.CompanyID == companyID && m.Queue == member.Queue).ToList();
                int at = position == null || position >= same.Count ? Store.QueueMembers.Count : Store.QueueMembers.IndexOf(same[Math.Max(0, position.Value)]);
                Store.QueueMembers.Insert(at, member);
            }
            Publish(companyID, Member<QueueMemberAddedEvent>(member), Status(member.Queue));
            return true;
        }

        public bool RemoveMemberFromQueue(int companyID, string queue, string iface)
        {
            var q = Store.Queue(companyID, queue);
            if (q == null)
                return false;
            string name = q.Extension.ToString();
            lock (Store.Gate)
                if (Store.QueueMembers.RemoveAll(m => m.CompanyID == companyID && m.Queue == name && (m.Iface == iface || m.Extension == iface)) == 0)
                    return false;
            Publish(companyID, new QueueMemberRemovedEvent { Queue = name, Iface = iface.Contains("/") ? iface : "SIP/" + iface }, Status(name));
            return true;
        }

        private T Member<T>(QueueMember m) where T : QueueMemberEvent, new()
        {
            bool busy;
            lock (legs)
                busy = legs.Any(l => l.CompanyID == m.CompanyID && l.Extension == m.Extension);
            return new T
            {
                Queue = m.Queue, Iface = m.Iface, Member = m.Extension, MemberName = Store.Extension(m.CompanyID, m.Extension)?.Name,
                Penalty = m.Penalty, Paused = m.Paused, Status = busy ? AgentState.InUse : AgentState.NotInUse
            };
        }

        private QueueStatusEvent Status(string queue)
        {
            lock (legs)
                return new QueueStatusEvent { Queue = queue, Calls = legs.Count(l => l.Queue == queue) };
        }

        // ---- calls ----

        private Leg NewLeg(int companyID, string extension, string number, string name, SpeakingEnum stage, CallDirection direction)
        {
            var leg = new Leg
            {
                CompanyID = companyID, Extension = extension, Number = number, Name = name, Stage = stage, Direction = direction,
                Channel = $"SIP/{extension ?? "trunk"}-{Guid.NewGuid().ToString("N").Substring(0, 8)}"
            };
            lock (legs)
                legs.Add(leg);
            return leg;
        }

        private List<Leg> Legs(int companyID)
        {
            lock (legs)
                return legs.Where(l => l.CompanyID == companyID).ToList();
        }

        private Leg Find(int companyID, string channel)
        {
            lock (legs)
                return legs.FirstOrDefault(l => l.CompanyID == companyID && l.Channel == channel);
        }

        /// <summary>The extension's call now: a consultation first, else its latest leg.</summary>
        private Leg LegOf(int companyID, string extension)
        {
            lock (legs)
                return legs.LastOrDefault(l => l.CompanyID == companyID && l.Extension == extension && !l.OnHold) ?? legs.LastOrDefault(l => l.CompanyID == companyID && l.Extension == extension);
        }

        private static CallEvent Call(Leg leg) => new CallEvent
        {
            Extension = leg.Extension, Channel = leg.Channel, OtherChannel = leg.Peer?.Channel, OtherNumber = leg.Peer?.Number,
            OtherName = leg.Peer?.Name, Direction = leg.Direction, CallType = leg.Stage, StartTime = leg.Start,
            OtherVariables = new Dictionary<string, string>()
        };

        private static QueueJoinEvent Waiting(Leg leg) => new QueueJoinEvent
        {
            Queue = leg.Queue, Channel = leg.Channel, CallerNumber = leg.Number, CallerName = leg.Name, Position = 1, Joined = leg.Start
        };

        private AsteriskEvent[] End(params Leg[] ended)
        {
            var events = new List<AsteriskEvent>();
            foreach (Leg leg in ended.Where(l => l != null))
            {
                lock (legs)
                    if (!legs.Remove(leg))
                        continue;
                events.Add(leg.Queue != null ? new QueueLeaveEvent { Queue = leg.Queue, Channel = leg.Channel } : (AsteriskEvent)new EndEvent { Channel = leg.Channel, Extension = leg.Extension });
                if (leg.Queue != null)
                    events.Add(Status(leg.Queue));
            }
            return events.ToArray();
        }

        /// <summary>A call from one party to another: a phone of the company rings (following its forward), else the call goes out.</summary>
        private bool Dial(int companyID, string from, string to, string fromDescription, string toDescription)
        {
            Extension caller = Store.Extension(companyID, from);
            if (caller == null || string.IsNullOrWhiteSpace(to))
                return false;
            string target = Store.Extension(companyID, to)?.Forward ?? to;
            Extension callee = Store.Extension(companyID, target);
            Leg a = NewLeg(companyID, from, from, fromDescription ?? caller.Name, SpeakingEnum.Outgoing, CallDirection.Outbound);
            Leg b = NewLeg(companyID, callee?.Number, target, toDescription ?? callee?.Name, callee == null ? SpeakingEnum.Talking : SpeakingEnum.Incoming, CallDirection.Inbound);
            a.Peer = b;
            b.Peer = a;
            Publish(companyID, Call(a), b.Extension != null ? Call(b) : null);
            return true;
        }

        public bool MakeCall(int companyID, string from, string to, string fromDescription, string toDescription) => Dial(companyID, from, to, fromDescription, toDescription);
        public bool MakeCallRouted(int companyID, string from, string to, string fromDescription, string toDescription, ConnectionMethod route) => Dial(companyID, from, to, fromDescription, toDescription);
        public bool MakeKnockOnCall(int companyID, string from, string to, string fromDescription, string toDescription, bool knockOn) => Dial(companyID, from, to, fromDescription, toDescription);

        /// <summary>Calls numbertodial and puts the answered call into the queue, where it waits for an agent.</summary>
        public bool QueueOutgoingCall(int companyID, string queue, string numbertodial)
        {
            var q = Store.Queue(companyID, queue);
            if (q == null || string.IsNullOrWhiteSpace(numbertodial))
                return false;
            Leg leg = NewLeg(companyID, null, numbertodial, null, SpeakingEnum.Talking, CallDirection.Outbound);
            leg.Queue = q.Extension.ToString();
            Publish(companyID, Waiting(leg), Status(leg.Queue));
            return true;
        }

        /// <summary>Joins the party on channel to extension: its former peer (or its place in a queue) ends.</summary>
        private bool Connect(int companyID, string channel, string extension, SpeakingEnum stage, string callerName = null)
        {
            Leg party = Find(companyID, channel);
            Extension target = Store.Extension(companyID, extension);
            if (party == null || string.IsNullOrWhiteSpace(extension))
                return false;
            var events = new List<AsteriskEvent>(End(party.Peer));
            if (party.Queue != null)
            {
                events.AddRange(End(party));
                party.Queue = null;
                lock (legs)
                    legs.Add(party);
            }
            Leg leg = NewLeg(companyID, target?.Number, target?.Number ?? extension, target?.Name, target == null ? SpeakingEnum.Talking : stage, CallDirection.Inbound);
            if (callerName != null)
                party.Name = callerName;
            leg.Peer = party;
            party.Peer = leg;
            party.Stage = SpeakingEnum.Talking;
            events.Add(leg.Extension != null ? Call(leg) : null);
            events.Add(party.Extension != null ? Call(party) : null);
            Publish(companyID, events.ToArray());
            return true;
        }

        public bool TransferCall(int companyID, string channel, string extension, string callerid) => Connect(companyID, channel, extension, SpeakingEnum.Incoming, callerid);
        public bool TransferCallRouted(int companyID, string extension, string channel, string to, ConnectionMethod route) => Connect(companyID, channel, to, SpeakingEnum.Incoming);
        public bool TakeCall(int companyID, string channel, string destinationExtension) => Connect(companyID, channel, destinationExtension, SpeakingEnum.Talking);
        public bool TakeCallByAutoAnswer(int companyID, string channel, string destinationExtension, bool autoAnswer) => Connect(companyID, channel, destinationExtension, autoAnswer ? SpeakingEnum.Talking : SpeakingEnum.Incoming);

        /// <summary>Takes a call ringing on another phone (channel is the ringing leg) to extension.</summary>
        public bool TakeRingingCall(int companyID, string channel, string extension)
        {
            Leg ringing = Find(companyID, channel);
            return ringing?.Peer != null && Connect(companyID, ringing.Peer.Channel, extension, SpeakingEnum.Talking);
        }

        public bool BridgeCalls(int companyID, string channelA, string channelB)
        {
            Leg a = Find(companyID, channelA), b = Find(companyID, channelB);
            if (a == null || b == null || a == b)
                return false;
            var events = new List<AsteriskEvent>(End(a.Peer == b ? null : a.Peer, b.Peer == a ? null : b.Peer));
            a.Peer = b;
            b.Peer = a;
            a.Stage = b.Stage = SpeakingEnum.Talking;
            events.Add(a.Extension != null ? Call(a) : null);
            events.Add(b.Extension != null ? Call(b) : null);
            Publish(companyID, events.ToArray());
            return true;
        }

        public bool HangupCall(int companyID, string channel)
        {
            Leg leg = Find(companyID, channel);
            if (leg == null)
                return false;
            Publish(companyID, End(leg, leg.Peer));
            return true;
        }

        public bool HangupCallRouted(int companyID, string channel, ConnectionMethod route) => HangupCall(companyID, channel);

        public bool MuteAudio(int companyID, string channel, MuteAudioDirection direction) => Find(companyID, channel) != null;
        public bool UnmuteAudio(int companyID, string channel, MuteAudioDirection direction) => Find(companyID, channel) != null;

        /// <summary>Holds the call on channel (the transferring phone's leg) and calls `to` from the same phone.</summary>
        public bool StartAttendedTransferCall(int companyID, string channel, string to)
        {
            Leg held = Find(companyID, channel);
            if (held?.Extension == null || held.Peer == null || consultations.ContainsKey(companyID + "/" + held.Extension))
                return false;
            held.OnHold = true;
            Publish(companyID, new HoldOnEvent { Channel = held.Channel });
            if (!Dial(companyID, held.Extension, to, null, null))
                return false;
            lock (consultations)
                consultations[companyID + "/" + held.Extension] = Tuple.Create(held, LegOf(companyID, held.Extension));
            return true;
        }

        /// <summary>Joins the held caller to the party consulted; the transferring phone leaves both calls.</summary>
        public bool CompleteAttendedTransferCall(int companyID, string extension)
        {
            var consultation = TakeConsultation(companyID, extension);
            if (consultation == null)
                return false;
            Leg caller = consultation.Item1.Peer, target = consultation.Item2.Peer;
            var events = new List<AsteriskEvent>(End(consultation.Item1, consultation.Item2));
            if (caller != null && target != null)
            {
                caller.Peer = target;
                target.Peer = caller;
                target.Stage = caller.Stage = SpeakingEnum.Talking;
                events.Add(target.Extension != null ? Call(target) : null);
                events.Add(caller.Extension != null ? Call(caller) : null);
            }
            Publish(companyID, events.ToArray());
            return true;
        }

        /// <summary>Ends the consultation call and takes the held caller back.</summary>
        public bool CancelAttendedTransferCall(int companyID, string extension)
        {
            var consultation = TakeConsultation(companyID, extension);
            if (consultation == null)
                return false;
            consultation.Item1.OnHold = false;
            var events = new List<AsteriskEvent>(End(consultation.Item2, consultation.Item2.Peer)) { new HoldOffEvent { Channel = consultation.Item1.Channel } };
            Publish(companyID, events.ToArray());
            return true;
        }

        private Tuple<Leg, Leg> TakeConsultation(int companyID, string extension)
        {
            lock (consultations)
            {
                if (extension == null || !consultations.TryGetValue(companyID + "/" + extension, out var consultation))
                    return null;
                consultations.Remove(companyID + "/" + extension);
                return consultation;
            }
        }

        public bool StartAttendedTransferCallRouted(int companyID, string extension, string to, ConnectionMethod route) => LegOf(companyID, extension) is Leg leg && StartAttendedTransferCall(companyID, leg.Channel, to);
        public bool CompleteAttendedTransferCallRouted(int companyID, string extension, ConnectionMethod route) => CompleteAttendedTransferCall(companyID, extension);
        public bool CancelAttendedTransferCallRouted(int companyID, string extension, ConnectionMethod route) => CancelAttendedTransferCall(companyID, extension);

        /// <summary>Has the phone register again: its peer state goes out anew; answers the state, or null for an unknown extension.</summary>
        public string ReloadExtension(int companyID, string extension)
        {
            Extension phone = Store.Extension(companyID, extension);
            if (phone == null)
                return null;
            Publish(companyID, new PeerStateEvent { Extension = extension, State = PeerState.Registered, IpAddress = phone.Ip });
            return PeerState.Registered.ToString();
        }

        public int GetConnectionMethodToPhone(int companyID, string extension, string ip) => Store.Extension(companyID, extension)?.ConnectionMethod ?? (int)ConnectionMethod.Undefined;

        public string GetExtensionIP(int companyID, string extension) => Store.Extension(companyID, extension)?.Ip;
    }
}
