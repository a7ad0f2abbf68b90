namespace BackendService.Contracts.Enums.QueueWindow
{
    /// <summary>The list a queue window shows: the queue's agents or its waiting callers.</summary>
    public enum QueueWindowContent
    {
        Agents,
        Waitings
    }
}
