namespace Models.Tree.Peanut
{
    /// <summary>The outcome of a group operation (IContextCenter.ManageQueueAgentsFluent).</summary>
    public class PeanutResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}

namespace Models.Tree.Peanut.Functions
{
    /// <summary>The operations on a group of the tree.</summary>
    public enum UnitActions
    {
        Create
    }
}
