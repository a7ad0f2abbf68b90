/*
 * Holds a phone's live exchange state (do-not-disturb, forwarding, pause, registration, address
 * and calls) and raises change notices for it. Every change that alters what a contact shows goes
 * through RaiseOwners, which makes each owning contact in ContactElements rerun its RaisePhones.
 * Both the call list and the owner list are locked whenever they are read or changed, and copies
 * are handed out, so callers and owners never iterate while holding a lock. Clear resets the live
 * state at once and raises one notice for all properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using AsteriskService.Services.DTO.Events;
using Models.Tree.Interfaces;

namespace Models.Tree.Abstract
{
    /// <summary>Base of every phone of the tree: its owners, its calls and its live exchange state.</summary>
    public abstract class AbstractPhoneItem<TDTO> : ModelBase<TDTO>, IPhoneItem, IDisposable where TDTO : class
    {
        /// <summary>
        /// Reached only under a lock on the list itself; TalkItems gives out copies.
        /// </summary>
        private readonly List<ITalkItem> _talkItems = new List<ITalkItem>();
        private bool _dnd, _noc, _pause, _isDefault, _isHidden;
        private string _cfw, _duo, _phoneIp, _firmware, _queueInfoToolTip;
        private int _phonePort, _order;
        private PeerState _phoneState = PeerState.Unavailable;
        private List<ICalendarItem> _calendars = new List<ICalendarItem>();

        protected AbstractPhoneItem(TDTO dto, IDataContext dataContext) : base(dto, dataContext)
        {
        }

        public abstract string Name { get; set; }
        public abstract string Extension { get; set; }
        public virtual string Mobile => null;
        public virtual bool IsMobile { get; set; }
        public virtual string Email { get; set; }
        public virtual bool IsCustomPhone { get; set; }
        public virtual bool IsSpeedDial => false;
        public virtual bool IsDDINumber => false;
        public virtual bool IsExternalMobile => false;
        public virtual List<string> DDINumbers => new List<string>();

        public SettingType Type => SettingType.PhoneNumber;
        /// <summary>
        /// 0 when the extension is not a whole number, for example "12a" or null.
        /// </summary>
        public int ExtensionInt => int.TryParse(Extension, out int number) ? number : 0;
        public string ExtensionMobile => IsMobile && !string.IsNullOrEmpty(Mobile) ? Mobile : Extension;
        /// <summary>
        /// With Name "Desk", IsMobile true and Mobile "0700", the text is "Desk (0700)"; with an
        /// empty Name it is just "0700".
        /// </summary>
        public string DisplayText => string.IsNullOrEmpty(Name) ? ExtensionMobile : $"{Name} ({ExtensionMobile})";
        public bool SharedPhone { get; set; }

        public int Order { get => _order; set => Set(ref _order, value); }
        public bool IsDefault { get => _isDefault; set => Set(ref _isDefault, value); }
        public bool IsHidden { get => _isHidden; set => Set(ref _isHidden, value); }
        /// <summary>
        /// Set returns true only on a real change, so owners are re-raised only then.
        /// </summary>
        public bool Dnd { get => _dnd; set { if (Set(ref _dnd, value)) RaiseOwners(); } }
        public string Cfw { get => _cfw; set => Set(ref _cfw, value); }
        public string Duo { get => _duo; set => Set(ref _duo, value); }
        public bool NOC { get => _noc; set => Set(ref _noc, value); }
        /// <summary>
        /// Read-only here; SetPause changes it and tells the owners.
        /// </summary>
        public bool Pause => _pause;
        /// <summary>
        /// HasPrivateIP is derived from the address, so it is raised with it.
        /// </summary>
        public string PhoneIp { get => _phoneIp; set { if (Set(ref _phoneIp, value)) RaisePropertyChanged(nameof(HasPrivateIP)); } }
        public int PhonePort { get => _phonePort; set => Set(ref _phonePort, value); }
        public string PhoneFirmware { get => _firmware; set => Set(ref _firmware, value); }
        public AsteriskService.Services.DTO.ConnectionMethod ConnectionMethod { get; set; }
        /// <summary>
        /// A null list is stored as an empty one, so readers never see null.
        /// </summary>
        public List<ICalendarItem> Calendars { get => _calendars; set => Set(ref _calendars, value ?? new List<ICalendarItem>()); }
        public string QueueInfoToolTip => _queueInfoToolTip;

        public PeerState PhoneState
        {
            get => _phoneState;
            // IsRegistered is derived from the state, so it is raised with it.
            set { if (Set(ref _phoneState, value)) RaisePropertyChanged(nameof(IsRegistered)); }
        }

        public bool IsRegistered => _phoneState == PeerState.Registered || _phoneState == PeerState.Reachable;

        /// <summary>True when the phone's address is in a private (RFC 1918) range, so the client can reach it directly.</summary>
        public bool HasPrivateIP
        {
            get
            {
                if (!IPAddress.TryParse(_phoneIp ?? "", out IPAddress ip)) return false;
                byte[] b = ip.GetAddressBytes();
                return b.Length == 4 && (b[0] == 10 || (b[0] == 172 && b[1] >= 16 && b[1] <= 31) || (b[0] == 192 && b[1] == 168));
            }
        }

        /// <summary>The contacts that own the phone (a shared phone may have several).</summary>
        public List<IContactNode> ContactElements { get; } = new List<IContactNode>();

        /// <summary>
        /// The first owner, or null when no contact owns the phone.
        /// </summary>
        public IContactNode TryGetParent { get { lock (ContactElements) return ContactElements.FirstOrDefault(); } }

        public List<ITalkItem> TalkItems { get { lock (_talkItems) return new List<ITalkItem>(_talkItems); } }

        /// <summary>Ringing when a call rings, Connected while a call is up, Waiting when idle.</summary>
        public EnumCallStatus CallStatus
        {
            get
            {
                var talks = TalkItems;
                if (talks.Count == 0) return EnumCallStatus.Waiting;
                // A ringing call outranks the others; any other non-empty list counts as
                // Connected, whatever the other calls' statuses are.
                if (talks.Any(t => t.CallStatus == EnumCallStatus.Alerting)) return EnumCallStatus.Alerting;
                return EnumCallStatus.Connected;
            }
        }

        public void SetPause(bool pause)
        {
            if (Set(ref _pause, pause, nameof(Pause))) RaiseOwners();
        }

        /// <summary>Adds the call, replacing an earlier state of the same channel.</summary>
        public void AddTalkItem(ITalkItem talkItem)
        {
            lock (_talkItems)
            {
                // Keeps at most one call per channel, so a later event for a channel replaces the
                // earlier one.
                _talkItems.RemoveAll(t => t.Channel == talkItem.Channel);
                _talkItems.Add(talkItem);
            }
            RaiseTalkItem();
        }

        public void RemoveTalkItem(ITalkItem talkItem)
        {
            bool removed;
            // Notices go out only when the call was actually in the list.
            lock (_talkItems) removed = _talkItems.Remove(talkItem);
            if (removed) RaiseTalkItem();
        }

        /// <summary>The call has ended: it leaves the live call list.</summary>
        public void OnEndEvent(ITalkItem talkItem)
        {
            // Only the shared call dictionary is touched here; the phone's own list changes
            // through RemoveTalkItem.
            if (talkItem?.Channel != null && DataContext != null)
                DataContext.TalkItemDictionary.TryRemove(talkItem.Channel, out _);
        }

        /// <summary>Fills the call's history with the earlier calls with the same party that are known here.</summary>
        public void TryGetCallHistory(ITalkItem talkItem)
        {
            if (talkItem == null || DataContext == null) return;
            // Up to the five most recent calls whose caller number equals the call's other number,
            // newest first.
            talkItem.CallerHistories = DataContext.LocalCallHistory
                .Where(h => h.CallerPhoneNumber == talkItem.OtherNumber)
                .OrderByDescending(h => h.Starttime)
                .Take(5)
                .ToList();
        }

        /// <summary>Rewrites the tool tip that names the queues the phone is a member of (paused ones marked).</summary>
        public void UpdateQueueInfoToolTip()
        {
            var agents = DataContext?.QueueAgents.Where(a => a.Phone == this).ToList() ?? new List<IQueueAgent>();
            // One line per queue; a paused membership gets the translated word for Paused in
            // brackets, and null is stored when the phone is in no queue.
            _queueInfoToolTip = agents.Count == 0 ? null
                : string.Join(Environment.NewLine, agents.Select(a => a.Queue?.DisplayName + (a.Paused ? " (" + StaticTranslations.Instance.Translate("Paused") + ")" : "")));
            RaisePropertyChanged(nameof(QueueInfoToolTip));
        }

        /// <summary>
        /// Unlike RaiseTalkItem, this leaves the owning contacts alone.
        /// </summary>
        public void RaiseTalkItemConfrence()
        {
            RaisePropertyChanged(nameof(TalkItems));
            RaisePropertyChanged(nameof(CallStatus));
        }

        public void RaiseTalkItem()
        {
            RaisePropertyChanged(nameof(TalkItems));
            RaisePropertyChanged(nameof(CallStatus));
            RaiseOwners();
        }

        /// <summary>Forgets the live state; the exchange sends it again after a clear.</summary>
        public void Clear()
        {
            lock (_talkItems) _talkItems.Clear();
            // The fields are written directly, bypassing Set, so the single all-properties notice
            // below covers them; PhoneState, the address, the port and the firmware are kept.
            _dnd = _noc = _pause = false;
            _cfw = _duo = null;
            RaisePropertyChanged(string.Empty);
            RaiseOwners();
        }

        private void RaiseOwners()
        {
            List<IContactNode> owners;
            // The list is copied under the lock and the owners are called after it is released, so
            // their handlers run without holding it.
            lock (ContactElements) owners = new List<IContactNode>(ContactElements);
            owners.ForEach(c => c.RaisePhones());
        }

        /// <summary>Ends a batch of changes made to a new phone: views read it again.</summary>
        public void Dispose()
        {
            // An empty property name tells listeners that every property may have changed.
            RaisePropertyChanged(string.Empty);
        }

        public override string ToString() => DisplayText;
    }
}
