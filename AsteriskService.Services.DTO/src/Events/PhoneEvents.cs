using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AsteriskService.Services.DTO.Events
{
    /// <summary>An event about an extension (a phone).</summary>
    [DataContract]
    public abstract class ExtensionEvent : AsteriskEvent
    {
        [DataMember]
        public string Extension { get; set; }
    }

    /// <summary>An event about one channel (one leg of a call).</summary>
    [DataContract]
    public abstract class ChannelEvent : AsteriskEvent
    {
        [DataMember]
        public string Channel { get; set; }
    }

    /// <summary>A call on Extension, new or changed: ringing, dialling or answered.</summary>
    [DataContract]
    public class CallEvent : ExtensionEvent
    {
        [DataMember]
        public string Channel { get; set; }

        [DataMember]
        public string OtherChannel { get; set; }

        [DataMember]
        public string OtherNumber { get; set; }

        [DataMember]
        public string OtherName { get; set; }

        [DataMember]
        public CallDirection Direction { get; set; }

        [DataMember]
        public SpeakingEnum CallType { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        /// <summary>Channel variables of the other party (e.g. CPR, customer number).</summary>
        [DataMember]
        public Dictionary<string, string> OtherVariables { get; set; }
    }

    [DataContract]
    public class EndEvent : ChannelEvent
    {
        [DataMember]
        public string Extension { get; set; }
    }

    [DataContract]
    public class HoldOnEvent : ChannelEvent { }

    [DataContract]
    public class HoldOffEvent : ChannelEvent { }

    [DataContract]
    public class MusicOnHoldOnEvent : ChannelEvent { }

    [DataContract]
    public class MusicOnHoldOffEvent : ChannelEvent { }

    [DataContract]
    public class DNDOnEvent : ExtensionEvent { }

    [DataContract]
    public class DNDOffEvent : ExtensionEvent { }

    [DataContract]
    public class NOCOnEvent : ExtensionEvent { }

    [DataContract]
    public class NOCOffEvent : ExtensionEvent { }

    [DataContract]
    public class PauseOnEvent : ExtensionEvent { }

    [DataContract]
    public class PauseOffEvent : ExtensionEvent { }

    /// <summary>Calls to Extension are forwarded to Value.</summary>
    [DataContract]
    public class CfwdOnEvent : ExtensionEvent
    {
        [DataMember]
        public string Value { get; set; }
    }

    [DataContract]
    public class CfwdOffEvent : ExtensionEvent { }

    /// <summary>Calls to Extension also ring on Value.</summary>
    [DataContract]
    public class DualOnEvent : ExtensionEvent
    {
        [DataMember]
        public string Value { get; set; }
    }

    [DataContract]
    public class DualOffEvent : ExtensionEvent { }

    [DataContract]
    public class PeerStateEvent : ExtensionEvent
    {
        [DataMember]
        public PeerState State { get; set; }

        [DataMember]
        public string IpAddress { get; set; }

        [DataMember]
        public int IpPort { get; set; }

        [DataMember]
        public string Firmware { get; set; }
    }

    /// <summary>The service's link to the exchange went up or down.</summary>
    [DataContract]
    public class AsteriskConnectionEvent : AsteriskEvent
    {
        [DataMember]
        public bool IsConnected { get; set; }
    }

    /// <summary>Forget all calls, queue callers and agents: the full state follows.</summary>
    [DataContract]
    public class ClearStateEvent : AsteriskEvent { }

    /// <summary>The full state sent after a subscription or ClearStateEvent is complete.</summary>
    [DataContract]
    public class CompleteStateEndEvent : AsteriskEvent { }
}
