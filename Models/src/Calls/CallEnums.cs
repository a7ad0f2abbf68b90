namespace Models
{
    /// <summary>The state of a call, of a phone (Waiting, Alerting, Connected) or of a contact (Waiting, Ringing, Connected).</summary>
    public enum EnumCallStatus
    {
        Waiting,
        Ringing,
        Alerting,
        Offering,
        OutgoingCall,
        Answer,
        Connected,
        Established,
        Hold,
        Held,
        IncommingConference,
        AutomaticConference
    }

    /// <summary>The state of a switch (a phone-system switch box).</summary>
    public enum SwitchStates
    {
        SwitchUnknown,
        SwitchOn,
        SwitchOff
    }
}
