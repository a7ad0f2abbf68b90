namespace AsteriskService.Services.DTO
{
    /// <summary>How call control reaches a phone: straight to the phone, or through the exchange.</summary>
    public enum ConnectionMethod
    {
        Undefined = 0,
        Direct = 1,
        Ask = 2,
        WhenAvailable = 3,
        Overwrite = 4,
        AsteriskOverLan = 5,
        AsteriskRemote = 6
    }

    public enum MuteAudioDirection
    {
        In,
        Out,
        All
    }
}
