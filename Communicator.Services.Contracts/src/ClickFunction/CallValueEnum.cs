namespace Communicator.Services.ClickFunction
{
    /// <summary>Which calls start a new click entry (and clear the old ones): incoming at their start, outgoing at their end, or both.</summary>
    public enum CallValueEnum
    {
        Start,
        End,
        Start_End
    }
}
