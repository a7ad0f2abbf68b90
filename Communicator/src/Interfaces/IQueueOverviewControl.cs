namespace Communicator.Interfaces
{
    /// <summary>Marks the controls that show a queue (an OverviewQueue) in a cell of the overview wall.</summary>
    public interface IQueueOverviewControl
    {
    }
}
