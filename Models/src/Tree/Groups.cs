using System.Collections.Generic;
using System.Linq;
using AsteriskService.Services.DTO.Events;
using Communicator.Services.DTO;
using Models.Tree;
using Models.Tree.Interfaces;

namespace Models
{
    /// <summary>
    /// Base of the tree's groups. Members are worked out from the loaded data each time they are read:
    /// the groups and queues whose Parent is this group, and the contacts added here that are still loaded.
    /// </summary>
    public abstract class GroupNode<TDTO> : ModelBase<TDTO>, IGroupNode where TDTO : class
    {
        private readonly ThreadSafeList<IContactNode> _contacts = new ThreadSafeList<IContactNode>();
        private IGroupNode _parent;
        private bool _isHidden, _isExpanded, _checked;
        private int _order;

        protected GroupNode(TDTO dto, IDataContext dataContext) : base(dto, dataContext)
        {
        }

        public abstract int ID { get; }
        public abstract string Name { get; set; }
        public virtual SettingType Type => SettingType.AbstractTreeNodeCollection;
        public virtual bool Editable => false;

        public IGroupNode Parent { get => _parent; set => Set(ref _parent, value); }
        public int Order { get => _order; set => Set(ref _order, value); }
        public bool IsHidden { get => _isHidden; set => Set(ref _isHidden, value); }
        public bool IsExpanded { get => _isExpanded; set => Set(ref _isExpanded, value); }
        public bool Checked { get => _checked; set => Set(ref _checked, value); }

        public List<ITreeNode> AllMembers => ChildNodes().OrderBy(n => n.Order).ThenBy(n => n.Name).ToList();

        /// <summary>The members shown: hidden groups and contacts are left out.</summary>
        public List<ITreeNode> Members => AllMembers.Where(IsShown).ToList();

        protected virtual IEnumerable<ITreeNode> ChildNodes()
        {
            if (DataContext == null) return _contacts;
            var loaded = new HashSet<IContactNode>(DataContext.ContactElements);
            return DataContext.Groups.Where(g => g != null && g.Parent == this).Cast<ITreeNode>()
                .Concat(DataContext.QueueElements.Where(q => q.Parent == this))
                .Distinct()
                .Concat(_contacts.Where(loaded.Contains));
        }

        private static bool IsShown(ITreeNode node)
        {
            return !(node is IGroupNode group && group.IsHidden) && !(node is IContactNode contact && contact.IsHidden);
        }

        /// <summary>Puts the contact in this group (it keeps its other groups) and in the loaded data.</summary>
        public virtual void AddContact(IContactNode contact)
        {
            if (contact == null) return;
            _contacts.AddIfMissing(contact);
            contact.AddGroup(this);
            DataContext?.ContactElements.AddIfMissing(contact);
            RaiseMembers();
        }

        public void AddContacts(IEnumerable<IContactNode> contacts)
        {
            foreach (var contact in contacts.ToList()) AddContact(contact);
        }

        /// <summary>Takes the contact out of this group; a contact left in no group leaves the loaded data.</summary>
        public virtual void RemoveContact(IContactNode contact)
        {
            if (contact == null) return;
            _contacts.Remove(contact);
            contact.RemoveGroup(this);
            if (contact.CountGroups == 0) DataContext?.ContactElements.Remove(contact);
            RaiseMembers();
        }

        public virtual void RaiseMembers()
        {
            RaisePropertyChanged(nameof(Members));
            RaisePropertyChanged(nameof(AllMembers));
        }

        public override string ToString() => Name;
    }

    /// <summary>A location of the company; the fixed groups (system, queues, conferences, speed dials) are locations too.</summary>
    public class CompanyLocationNode : GroupNode<CompanyLocation>
    {
        public CompanyLocationNode(IDataContext dataContext, CompanyLocation dto) : base(dto, dataContext)
        {
            Order = dto.ID < 0 ? dto.ID : 0;
        }

        public override int ID => DTO.ID;
        public override string Name { get => DTO.Name; set { DTO.Name = value; RaisePropertyChanged(); } }
    }

    /// <summary>The group of the company's queues: its members are the queues whose Parent it is.</summary>
    public class QueueGroup : CompanyLocationNode
    {
        public QueueGroup(IDataContext dataContext, CompanyLocation dto) : base(dataContext, dto)
        {
        }
    }

    /// <summary>A group of the user's custom contacts (or a phone book, when it has a group key).</summary>
    public class ContactGroupNode : GroupNode<ContactGroup>
    {
        public ContactGroupNode(ContactGroup dto, IDataContext dataContext) : base(dto, dataContext)
        {
        }

        public override int ID => DTO.ID;
        public override string Name { get => DTO.GroupName; set { DTO.GroupName = value; RaisePropertyChanged(); } }
        public override bool Editable => true;

        /// <summary>The group is kept by an import or the phone book: "Add to my contacts" keys its own group by the group's name.</summary>
        public bool HasGroupKey => !string.IsNullOrEmpty(DTO.GroupKey) && DTO.GroupKey != DTO.GroupName;

        /// <summary>The group's record keeps its members' records (and no others), so a save of the group saves its contacts.</summary>
        public override void RaiseMembers()
        {
            DTO.Contacts = ChildNodes().OfType<AbstractContact<Contact>>().Select(c => c.DTO).ToList();
            base.RaiseMembers();
        }
    }

    /// <summary>A queue of the exchange: its agents, the callers waiting and its statistics.</summary>
    public class QueueElement : GroupNode<Queue>
    {
        private readonly ThreadSafeList<IQueueAgent> _agents = new ThreadSafeList<IQueueAgent>();
        private readonly ThreadSafeList<IQueueWaitingItem> _waiting = new ThreadSafeList<IQueueWaitingItem>();
        private QueueStatusEvent _statusEvent;
        private bool _isNoShow;

        public QueueElement(IDataContext dataContext, Queue dto) : base(dto, dataContext)
        {
            AgentsGroup = new QueueAgentsGroup(this);
        }

        /// <summary>The queue's agents panel, where a contact is dropped to join the queue.</summary>
        public QueueAgentsGroup AgentsGroup { get; }

        public override int ID => DTO.ID;

        /// <summary>The queue's number: the exchange names queues by it.</summary>
        public override string Name { get => DTO.Extension.ToString(); set { if (int.TryParse(value, out int ext)) DTO.Extension = ext; RaisePropertyChanged(); } }

        public string DisplayName => string.IsNullOrEmpty(DTO.Name) ? Name : DTO.Name;
        public override SettingType Type => SettingType.QueueGroup;

        /// <summary>The user does not follow this queue: its agents are kept apart (IDataContext.NoShowQueueAgents).</summary>
        public bool IsNoShow { get => _isNoShow; set => Set(ref _isNoShow, value); }

        public List<IQueueAgent> QueueAgents => _agents.Snapshot();
        public List<IQueueWaitingItem> WaitingItems => _waiting.OrderBy(w => (w as QueueWaitingItem)?.Position ?? 0).ToList();
        public int AgentCount => _agents.Count;
        public int PausedAgentCount => _agents.Count(a => a.Paused);
        public int WaitingCount => _waiting.Count;

        public QueueStatusEvent StatusEvent
        {
            get => _statusEvent;
            set { _statusEvent = value; RaisePropertyChanged(); }
        }

        /// <summary>The contacts whose phones are agents of the queue.</summary>
        protected override IEnumerable<ITreeNode> ChildNodes() =>
            _agents.Select(a => a.Phone?.TryGetParent).Where(c => c != null).Distinct();

        public void AddQueueAgent(IQueueAgent agent)
        {
            _agents.AddIfMissing(agent);
            DataContext?.QueueAgents.AddIfMissing(agent);
            RaiseCallStatusAndMembers();
            RaiseAgentCount();
        }

        public void RemoveQueueAgent(IQueueAgent agent)
        {
            _agents.Remove(agent);
            DataContext?.QueueAgents.Remove(agent);
            RaiseCallStatusAndMembers();
            RaiseAgentCount();
        }

        public void AddWaitingItem(IQueueWaitingItem item)
        {
            _waiting.AddIfMissing(item);
            DataContext?.QueueWaitingItems.AddIfMissing(item);
            RaiseCallStatusAndMembers();
        }

        public void RemoveWaitingItem(IQueueWaitingItem item)
        {
            _waiting.Remove(item);
            DataContext?.QueueWaitingItems.Remove(item);
            RaiseCallStatusAndMembers();
        }

        public void RaiseCallStatusAndMembers()
        {
            RaisePropertyChanged(nameof(WaitingItems));
            RaisePropertyChanged(nameof(WaitingCount));
            RaiseMembers();
        }

        public void RaiseAgentCount()
        {
            RaisePropertyChanged(nameof(QueueAgents));
            RaisePropertyChanged(nameof(AgentCount));
            RaisePropertyChanged(nameof(PausedAgentCount));
        }
    }
}

namespace Models.Tree
{
    /// <summary>A conference room of the exchange; its members are the calls in it.</summary>
    public class ConfrenceGroup : GroupNode<Communicator.Services.DTO.ConfrenceGroup>
    {
        public ConfrenceGroup(IDataContext dataContext, Communicator.Services.DTO.ConfrenceGroup dto) : base(dto, dataContext)
        {
        }

        public override int ID => 0;
        public override string Name { get => DTO.Extension; set { DTO.Extension = value; RaisePropertyChanged(); } }

        protected override IEnumerable<ITreeNode> ChildNodes() =>
            DataContext?.ConferenceElements.Where(c => c.Group == this) ?? Enumerable.Empty<ConfrenceElement>();

        /// <summary>Shows the room under the conferences group.</summary>
        public void AddGroup(ConfrenceGroup group)
        {
            group.Parent = DataContext.ConferenceGroup;
            DataContext.Groups.AddIfMissing(group);
            DataContext.ConferenceGroup?.RaiseMembers();
        }

        /// <summary>The room has closed: it and its calls leave the tree.</summary>
        public void RemoveGroup(ConfrenceGroup group)
        {
            DataContext.Groups.Remove(group);
            DataContext.ConferenceElements.RemoveAll(c => c.Group == group);
            DataContext.ConferenceGroup?.RaiseMembers();
        }
    }
}
