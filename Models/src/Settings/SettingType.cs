namespace Models
{
    /// <summary>The kind of a tree node (ITreeNode.Type): a group of nodes, a contact, a phone number, or a queue group.</summary>
    public enum SettingType
    {
        AbstractTreeNodeCollection,
        ContactNode,
        PhoneNumber,
        QueueGroup
    }
}
