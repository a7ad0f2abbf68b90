namespace AsteriskService.Services.DTO.Events
{
    public enum CallDirection
    {
        Inbound,
        Outbound
    }

    /// <summary>The stage of a call: ringing in, dialling out, or answered.</summary>
    public enum SpeakingEnum
    {
        Incoming,
        Outgoing,
        Talking
    }

    /// <summary>The registration state of a phone as the exchange sees it.</summary>
    public enum PeerState
    {
        Unavailable,
        Registered,
        Unregistered,
        Reachable,
        Unreachable
    }
}
