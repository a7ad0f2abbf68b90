using System.Collections.Generic;
using System.ComponentModel;
using Models.Tree.Interfaces;

namespace Models
{
    /// <summary>How the exchange hands a queue's calls to its agents.</summary>
    public enum QueueStrategy
    {
        [Description("Ring all")] ringall,
        [Description("Least recent")] leastrecent,
        [Description("Fewest calls")] fewestcalls,
        [Description("Random")] random,
        [Description("Round robin with memory")] rrmemory,
        [Description("Linear")] linear,
        [Description("Weighted random")] wrandom
    }

    /// <summary>The kind of a logged call.</summary>
    public enum CallTypeEnum
    {
        [Description("Incoming")] Incoming,
        [Description("Outgoing")] Outgoing,
        [Description("Internal")] Internal
    }

    /// <summary>The agents panel of a queue (the data a contact is dropped on to join the queue).</summary>
    public class QueueAgentsGroup
    {
        public QueueAgentsGroup(QueueElement queue)
        {
            Queue = queue;
        }

        public QueueElement Queue { get; }
        public List<IQueueAgent> Agents => Queue.QueueAgents;
    }
}
