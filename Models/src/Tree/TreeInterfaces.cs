using System;
using System.Collections.Generic;
using AsteriskService.Services.DTO.Events;
using Models.Tree.Interfaces;

namespace Models
{
    /// <summary>A node of the contacts tree: a group, a contact or a phone.</summary>
    public interface ITreeNode
    {
        string Name { get; }
        SettingType Type { get; }
        int Order { get; set; }
    }

    /// <summary>A node the tree view can open and close.</summary>
    public interface IExpandableNode
    {
        bool IsExpanded { get; set; }
    }

    /// <summary>A group of the tree: members are its child groups and the contacts that name it as a parent.</summary>
    public interface IGroupNode : ITreeNode, IExpandableNode
    {
        int ID { get; }
        new string Name { get; set; }
        IGroupNode Parent { get; set; }
        bool Editable { get; }
        bool IsHidden { get; set; }
        bool Checked { get; set; }
        List<ITreeNode> Members { get; }
        List<ITreeNode> AllMembers { get; }
        void AddContact(IContactNode contact);
        void AddContacts(IEnumerable<IContactNode> contacts);
        void RemoveContact(IContactNode contact);
        void RaiseMembers();
    }

    /// <summary>A contact of the tree (employee, custom contact, phone book or speed-dial entry).</summary>
    public interface IContactNode : ITreeNode
    {
        int ID { get; }
        new string Name { get; set; }
        bool Editable { get; }
        bool IsEmployee { get; }
        bool IsHidden { get; set; }
        bool IsSpeedDialContact { get; }
        List<IGroupNode> Parents { get; }
        List<string> ParentLocations { get; set; }
        int CountGroups { get; }
        bool ContainsGroup(IGroupNode group);
        void AddGroup(IGroupNode group);
        void RemoveGroup(IGroupNode group);
        /// <summary>The visible phones (hidden phones left out).</summary>
        List<IPhoneItem> Phones { get; }
        /// <summary>Every phone of the contact.</summary>
        List<IPhoneItem> PhonesAllMine { get; }
        IPhoneItem DefaultExtension { get; set; }
        EnumCallStatus CallStatus { get; set; }
        void AddPhone(IPhoneItem phone);
        void RemovePhone(IPhoneItem phone);
        void RaisePhones();
        void RefreshCalendars();
    }

    /// <summary>A phone (extension, mobile, custom number, ...) and its live state.</summary>
    public interface IPhoneItem : ITreeNode, IDisposable
    {
        new string Name { get; set; }
        string Extension { get; set; }
        int ExtensionInt { get; }
        string Mobile { get; }
        string ExtensionMobile { get; }
        string Email { get; set; }
        string DisplayText { get; }
        bool IsMobile { get; set; }
        bool IsDDINumber { get; }
        bool IsCustomPhone { get; set; }
        bool SharedPhone { get; set; }
        bool IsSpeedDial { get; }
        bool IsExternalMobile { get; }
        bool IsDefault { get; set; }
        bool IsHidden { get; set; }
        bool IsRegistered { get; }
        bool HasPrivateIP { get; }
        List<string> DDINumbers { get; }
        bool Dnd { get; set; }
        string Cfw { get; set; }
        string Duo { get; set; }
        bool NOC { get; set; }
        bool Pause { get; }
        void SetPause(bool pause);
        string PhoneIp { get; set; }
        int PhonePort { get; set; }
        PeerState PhoneState { get; set; }
        string PhoneFirmware { get; set; }
        AsteriskService.Services.DTO.ConnectionMethod ConnectionMethod { get; set; }
        EnumCallStatus CallStatus { get; }
        List<ITalkItem> TalkItems { get; }
        List<IContactNode> ContactElements { get; }
        IContactNode TryGetParent { get; }
        List<ICalendarItem> Calendars { get; set; }
        string QueueInfoToolTip { get; }
        void AddTalkItem(ITalkItem talkItem);
        void RemoveTalkItem(ITalkItem talkItem);
        void OnEndEvent(ITalkItem talkItem);
        void TryGetCallHistory(ITalkItem talkItem);
        void UpdateQueueInfoToolTip();
        void RaiseTalkItemConfrence();
        void RaiseTalkItem();
        void Clear();
    }

    /// <summary>A calendar appointment of a phone's owner.</summary>
    public interface ICalendarItem
    {
        string ID { get; }
        string Title { get; }
        DateTime StartTime { get; }
        DateTime EndTime { get; }
        Communicator.Services.DTO.CalendarEventStatus EventStatus { get; }
        string GetColour(int employeeID);
    }

    /// <summary>An earlier call with the other party of a call.</summary>
    public interface ICallerHistory
    {
        Communicator.Services.DTO.CDR DTO { get; }
        EmployeeElement ContactElement { get; set; }
        string CallerPhoneNumber { get; }
        string Phonenumber { get; }
        bool IsIncoming { get; }
        DateTime Starttime { get; }
    }
}

namespace Models.Tree.Interfaces
{
    /// <summary>A call on a phone.</summary>
    public interface ITalkItem
    {
        string Channel { get; }
        string OtherChannel { get; set; }
        string Number { get; }
        string OtherNumber { get; }
        string OtherName { get; set; }
        bool OnHold { get; set; }
        bool OnMusicHold { get; set; }
        CallDirection CallDirection { get; }
        EnumCallStatus CallStatus { get; }
        DateTime StartTime { get; }
        TimeSpan Duration { get; }
        Dictionary<string, string> Variables { get; }
        List<ICallerHistory> CallerHistories { get; set; }
        IPhoneItem Parent { get; }
        void RaiseDuration();
    }

    /// <summary>A phone that is a member of a queue.</summary>
    public interface IQueueAgent
    {
        string Iface { get; }
        QueueElement Queue { get; }
        IPhoneItem Phone { get; set; }
        bool Paused { get; }
    }

    /// <summary>A caller waiting in a queue.</summary>
    public interface IQueueWaitingItem
    {
        string Channel { get; }
        QueueElement Queue { get; }
        void RaiseDuration();
    }
}
