namespace Models.Enums
{
    /// <summary>The back-end services whose addresses the service-path look-up returns (the value is sent as the int).</summary>
    public enum ServiceTypeEnum
    {
        CommunicatorData = 1,
        AsteriskService = 2,
        ChatService = 3
    }
}
