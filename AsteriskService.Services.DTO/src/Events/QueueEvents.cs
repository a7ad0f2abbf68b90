/*
 * Data contracts for queue events: running totals for a queue, callers joining and leaving it, and
 * agents being added, updated or removed. The join and leave events derive from ChannelEvent, so a
 * waiting caller is identified by its Channel. A member is identified by Queue together with
 * Iface. Agent status uses AgentState from the back-end contracts, so both sides share its
 * numbering.
 */
using BackendService.Contracts.States;
using System;
using System.Runtime.Serialization;

namespace AsteriskService.Services.DTO.Events
{
    [DataContract]
    public class QueueStatusEvent : AsteriskEvent
    {
        [DataMember]
        public string Queue { get; set; }

        /// <summary>Callers waiting now.</summary>
        [DataMember]
        public int Calls { get; set; }

        [DataMember]
        public int Completed { get; set; }

        [DataMember]
        public int Abandoned { get; set; }

        /// <summary>Average wait and talk time, in seconds.</summary>
        [DataMember]
        public int HoldTime { get; set; }

        [DataMember]
        public int TalkTime { get; set; }
    }

    /// <summary>A caller entered Queue and waits at Position.</summary>
    [DataContract]
    public class QueueJoinEvent : ChannelEvent
    {
        [DataMember]
        public string Queue { get; set; }

        [DataMember]
        public string CallerNumber { get; set; }

        [DataMember]
        public string CallerName { get; set; }

        [DataMember]
        public int Position { get; set; }

        [DataMember]
        public DateTime Joined { get; set; }
    }

    [DataContract]
    public class QueueLeaveEvent : ChannelEvent
    {
        [DataMember]
        public string Queue { get; set; }
    }

    /// <summary>An agent of Queue: Iface is its device (e.g. SIP/101), Member its extension.</summary>
    [DataContract]
    public abstract class QueueMemberEvent : AsteriskEvent
    {
        [DataMember]
        public string Queue { get; set; }

        [DataMember]
        public string Iface { get; set; }

        [DataMember]
        public string Member { get; set; }

        [DataMember]
        public string MemberName { get; set; }

        [DataMember]
        public int Penalty { get; set; }

        /// <summary>
        /// Pause is kept apart from Status because AgentState has no paused value; Status reports
        /// only the device state.
        /// </summary>
        [DataMember]
        public bool Paused { get; set; }

        [DataMember]
        public int CallsTaken { get; set; }

        [DataMember]
        public AgentState Status { get; set; }
    }

    [DataContract]
    public class QueueMemberAddedEvent : QueueMemberEvent { }

    [DataContract]
    public class QueueMemberUpdatedEvent : QueueMemberEvent { }

    /// <summary>
    /// Derives straight from AsteriskEvent, not from QueueMemberEvent. It therefore carries only
    /// Queue and Iface, the pair that identifies the member to drop, and a check for
    /// QueueMemberEvent doesn't match it.
    /// </summary>
    [DataContract]
    public class QueueMemberRemovedEvent : AsteriskEvent
    {
        [DataMember]
        public string Queue { get; set; }

        [DataMember]
        public string Iface { get; set; }
    }
}
