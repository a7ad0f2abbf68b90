/*
 * Asks the user for a group name, creates a contact-tree group through the communicator handler of
 * the shared context, and hangs it under the given parent node. Queue requests make a global group
 * keyed by provider and tenant, the default Create action makes a non-global group with no key,
 * and any other action only echoes its own name back.
 */
using Communicator.Services.DTO;
using Models;
using Models.Tree.Peanut;
using Models.Tree.Peanut.Functions;
using ViewModels.Handlers;

namespace ViewModels
{
    /// <summary>Makes the groups of the contacts tree that the user asks for (IContextCenter.ManageQueueAgentsFluent).</summary>
    public class QueueAgentsManager
    {
        private readonly IContextCenter _context;

        public QueueAgentsManager(IContextCenter context)
        {
            _context = context;
        }

        /// <summary>A company-wide group of queue agents under the queues node, kept for the provider and tenant.</summary>
        public PeanutResult AddQueueRequest(string provider, string tenant, IGroupNode queues)
        {
            // The key joins both parts with a colon, so provider sip and tenant 42 give sip:42.
            return CreateGroup(queues, $"{provider}:{tenant}", true);
        }

        public PeanutResult DefaultActions(IGroupNode node, UnitActions action)
        {
            return action == UnitActions.Create ? CreateGroup(node, null, false) : new PeanutResult { Message = action.ToString() };
        }

        private PeanutResult CreateGroup(IGroupNode parent, string groupKey, bool isGlobal)
        {
            string name = MessageHandler.ShowInputBox("New group", "Group name", "");
            if (string.IsNullOrWhiteSpace(name))
                return new PeanutResult { Message = "No name" };

            ContactGroupNode group = _context.CommunicatorHandler.CreateContactGroup(name.Trim(), groupKey, isGlobal);
            group.Parent = parent;
            // Success means the server returned a group whose ID is positive.
            return new PeanutResult { Success = group.DTO != null && group.DTO.ID > 0, Message = group.Name };
        }
    }
}
