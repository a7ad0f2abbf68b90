namespace BackendService.Contracts.States
{
    /// <summary>The device state of a queue member, numbered as the exchange reports it.</summary>
    public enum AgentState
    {
        Unknown = 0,
        NotInUse = 1,
        InUse = 2,
        Busy = 3,
        Invalid = 4,
        Unavailable = 5,
        Ringing = 6,
        RingInUse = 7,
        OnHold = 8
    }
}
