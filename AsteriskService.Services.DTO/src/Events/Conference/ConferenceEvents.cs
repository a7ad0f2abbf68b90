/*
 * Data contracts for conference room events: a room starting or ending, and a caller joining or
 * leaving it by channel. All of them carry the room number from the shared ConferenceEvent base.
 */
using System.Runtime.Serialization;

namespace AsteriskService.Services.DTO.Events.Conference
{
    /// <summary>An event about the conference room Conference (its number).</summary>
    [DataContract]
    public abstract class ConferenceEvent : AsteriskEvent
    {
        [DataMember]
        public string Conference { get; set; }
    }

    [DataContract]
    public class ConferenceStartEvent : ConferenceEvent { }

    [DataContract]
    public class ConferenceEndEvent : ConferenceEvent { }

    /// <summary>The caller Number (Name) joined on Channel.</summary>
    [DataContract]
    public class ConferenceJoinEvent : ConferenceEvent
    {
        [DataMember]
        public string Channel { get; set; }

        [DataMember]
        public string Number { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int WLOperatorID { get; set; }
    }

    /// <summary>
    /// Carries only Channel, so a receiver has to match it to the earlier ConferenceJoinEvent of
    /// that Channel to know who left.
    /// </summary>
    [DataContract]
    public class ConferenceLeaveEvent : ConferenceEvent
    {
        [DataMember]
        public string Channel { get; set; }
    }
}
