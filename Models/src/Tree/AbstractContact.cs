using System;
using System.Collections.Generic;
using System.Linq;

namespace Models
{
    /// <summary>Base of every contact of the tree: its groups (parents) and its phones.</summary>
    public abstract class AbstractContact<TDTO> : ModelBase<TDTO>, IContactNode, IDisposable where TDTO : class
    {
        private readonly ThreadSafeList<IPhoneItem> _phones = new ThreadSafeList<IPhoneItem>();
        private readonly ThreadSafeList<IGroupNode> _parents = new ThreadSafeList<IGroupNode>();
        private IPhoneItem _defaultExtension;
        private EnumCallStatus? _callStatus;
        private bool _isHidden;
        private int _order;

        protected AbstractContact(TDTO dto, IDataContext dataContext) : base(dto, dataContext)
        {
        }

        public abstract int ID { get; }
        public abstract string Name { get; set; }
        public virtual bool Editable => false;
        public virtual bool IsEmployee => false;
        public virtual bool IsSpeedDialContact => false;
        public SettingType Type => SettingType.ContactNode;

        public int Order { get => _order; set => Set(ref _order, value); }
        public bool IsHidden { get => _isHidden; set => Set(ref _isHidden, value); }
        public List<string> ParentLocations { get; set; } = new List<string>();

        public List<IGroupNode> Parents => _parents.Snapshot();
        public int CountGroups => _parents.Count;
        public bool ContainsGroup(IGroupNode group) => _parents.Contains(group);
        public void AddGroup(IGroupNode group) => _parents.AddIfMissing(group);
        public void RemoveGroup(IGroupNode group) => _parents.Remove(group);

        public List<IPhoneItem> PhonesAllMine => _phones.Snapshot();

        /// <summary>The phones shown: hidden phones are left out, and DDI numbers unless the user shows them.</summary>
        public List<IPhoneItem> Phones => _phones.Where(p => !p.IsHidden && (!p.IsDDINumber || (DataContext?.ShowDDI ?? false))).ToList();

        /// <summary>The phone the contact is called on: the one chosen, else the one marked default, else the first extension.</summary>
        public IPhoneItem DefaultExtension
        {
            get => _defaultExtension ?? _phones.FirstOrDefault(p => p.IsDefault && !p.IsDDINumber)
                   ?? _phones.FirstOrDefault(p => !p.IsMobile && !p.IsDDINumber) ?? _phones.FirstOrDefault(p => !p.IsDDINumber);
            set { _defaultExtension = value; RaisePhones(); }
        }

        /// <summary>
        /// Ringing when one of the phones rings, Connected when one is in a call, else Waiting. A status set from
        /// outside (the new default phone's) holds until the phones change again.
        /// </summary>
        public EnumCallStatus CallStatus
        {
            get
            {
                if (_callStatus.HasValue) return _callStatus.Value;
                var statuses = _phones.Select(p => p.CallStatus).ToList();
                if (statuses.Contains(EnumCallStatus.Alerting)) return EnumCallStatus.Ringing;
                return statuses.Any(s => s != EnumCallStatus.Waiting) ? EnumCallStatus.Connected : EnumCallStatus.Waiting;
            }
            set
            {
                _callStatus = value == EnumCallStatus.Alerting ? EnumCallStatus.Ringing : value;
                RaisePropertyChanged();
            }
        }

        /// <summary>Gives the contact the phone, and registers the phone in the loaded data.</summary>
        public virtual void AddPhone(IPhoneItem phone)
        {
            if (phone == null) return;
            _phones.AddIfMissing(phone);
            lock (phone.ContactElements)
                if (!phone.ContactElements.Contains(this)) phone.ContactElements.Add(this);
            if (DataContext != null)
            {
                DataContext.PhoneItems.AddIfMissing(phone);
                if (!string.IsNullOrEmpty(phone.Extension)) DataContext.AllPhonesDictionary.TryAdd(phone.Extension, phone);
            }
            RaisePhones();
        }

        /// <summary>Takes the phone from the contact; a phone no contact owns any more leaves the loaded data.</summary>
        public virtual void RemovePhone(IPhoneItem phone)
        {
            if (phone == null || !_phones.Remove(phone)) return;
            bool orphan;
            lock (phone.ContactElements)
            {
                phone.ContactElements.Remove(this);
                orphan = phone.ContactElements.Count == 0;
            }
            if (_defaultExtension == phone) _defaultExtension = null;
            if (orphan && DataContext != null && !DataContext.SharedMobiles.Contains(phone)) DataContext.PhoneItems.Remove(phone);
            RaisePhones();
        }

        public virtual void RaisePhones()
        {
            _callStatus = null;
            RaisePropertyChanged(nameof(Phones));
            RaisePropertyChanged(nameof(PhonesAllMine));
            RaisePropertyChanged(nameof(DefaultExtension));
            RaisePropertyChanged(nameof(CallStatus));
        }

        /// <summary>Gives the phones the contact's appointments (public holidays included); only employees have calendars.</summary>
        public virtual void RefreshCalendars()
        {
            var items = !IsEmployee || DataContext == null ? new List<ICalendarItem>()
                : DataContext.CalendarItems.OfType<CalendarItem>().Where(c => c.IsHoliday || c.DTO.EmployeeID == ID).Cast<ICalendarItem>().ToList();
            foreach (var phone in _phones) phone.Calendars = items;
            RaisePropertyChanged(nameof(Phones));
        }

        /// <summary>Ends a batch of changes made to a new contact: views read it again.</summary>
        public void Dispose()
        {
            RaisePropertyChanged(string.Empty);
        }

        public override string ToString() => Name;
    }
}
