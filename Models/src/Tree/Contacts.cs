using System.Collections.Generic;
using System.Linq;
using Communicator.Services.DTO;

namespace Models
{
    /// <summary>An employee of the company (or a stand-in contact for phones no employee owns).</summary>
    public class EmployeeElement : AbstractContact<Employee>
    {
        private EmployeeStateEntry _stateEntry;
        private IPhoneItem _mobileForSMS;
        private bool? _isSMSSendable;

        public EmployeeElement(Employee dto, IDataContext dataContext) : base(dto, dataContext)
        {
        }

        public override int ID => DTO.ID;
        public override string Name { get => DTO.Name; set { DTO.Name = value; RaisePropertyChanged(); } }
        public string Email => DTO.Email;

        /// <summary>A real employee; contacts made up for phones without an owner have no ID.</summary>
        public override bool IsEmployee => DTO.ID > 0;

        public EmployeeStateEntry StateEntry
        {
            get => _stateEntry;
            set { _stateEntry = value; RaiseState(); }
        }

        public void RaiseState() => RaisePropertyChanged(nameof(StateEntry));

        public List<IPhoneItem> MobilePhones => PhonesAllMine.Where(p => p.IsMobile && !p.IsDDINumber).ToList();

        /// <summary>Phones removed in this session, offered again by the settings screen.</summary>
        public List<IPhoneItem> RemovedPhoneItems { get; } = new List<IPhoneItem>();

        public List<IPhoneItem> CalendarPhones => Phones.Where(p => !p.IsDDINumber && p.Calendars != null && p.Calendars.Any()).ToList();

        public string DefaultPhoneNumber => DefaultExtension?.ExtensionMobile;

        /// <summary>A number to call when no default is known: the first extension, else the first mobile.</summary>
        public string TryGetPhone =>
            (PhonesAllMine.FirstOrDefault(p => !p.IsDDINumber && !p.IsMobile && !string.IsNullOrEmpty(p.Extension))
             ?? PhonesAllMine.FirstOrDefault(p => p.IsMobile))?.ExtensionMobile;

        public bool HasDefaultExtensionActiveCall => DefaultExtension?.TalkItems.Any() ?? false;

        /// <summary>The default phone can take a call now: no call on it and not do-not-disturb.</summary>
        public bool IsCallReady => DefaultExtension != null && !DefaultExtension.Dnd && !DefaultExtension.TalkItems.Any();

        /// <summary>The mobile SMS are sent from: the one chosen, else the mobile the company setting names.</summary>
        public IPhoneItem MobileForSMS
        {
            get
            {
                if (_mobileForSMS != null) return _mobileForSMS;
                int? smsExtension = DataContext?.CurrentSettings?.CurrentCompany?.SMSExtension;
                return smsExtension.HasValue ? MobilePhones.FirstOrDefault(m => m.ExtensionInt == smsExtension.Value) : null;
            }
            set { _mobileForSMS = value; RaisePropertyChanged(); RaisePropertyChanged(nameof(IsSMSSendable)); }
        }

        public bool IsSMSSendable
        {
            get => _isSMSSendable ?? MobileForSMS != null;
            set { _isSMSSendable = value; RaisePropertyChanged(); }
        }

        public override void RemovePhone(IPhoneItem phone)
        {
            if (phone == null || !PhonesAllMine.Contains(phone)) return;
            base.RemovePhone(phone);
            if (!RemovedPhoneItems.Contains(phone)) RemovedPhoneItems.Add(phone);
            if (_mobileForSMS == phone) MobileForSMS = null;
        }

        /// <summary>Removes the mobile and every other mobile of the contact with the same number.</summary>
        public void RemoveMobiles(IPhoneItem mobile)
        {
            if (mobile == null) return;
            MobilePhones.Where(m => m == mobile || (m.Mobile != null && m.Mobile == mobile.Mobile)).ToList().ForEach(RemovePhone);
        }

        public override void RefreshCalendars()
        {
            base.RefreshCalendars();
            RaisePropertyChanged(nameof(CalendarPhones));
        }

        public override void RaisePhones()
        {
            base.RaisePhones();
            RaisePropertyChanged(nameof(MobilePhones));
            RaisePropertyChanged(nameof(HasDefaultExtensionActiveCall));
        }
    }

    /// <summary>A custom contact of one of the user's own groups; its phones are kept in its DTO.</summary>
    public class ContactElement : AbstractContact<Contact>
    {
        private bool _isNew;

        public ContactElement(Contact dto, IDataContext dataContext) : base(dto, dataContext)
        {
        }

        public override int ID => DTO.ID;
        public override string Name { get => DTO.ContactName; set { DTO.ContactName = value; RaisePropertyChanged(); } }
        public override bool Editable => true;

        /// <summary>Made just now; the edit window may still drop it.</summary>
        public bool IsNew { get => _isNew; set => Set(ref _isNew, value); }

        public List<IPhoneItem> AllMembers => PhonesAllMine;

        /// <summary>A new record (the server's copy) also takes the old one's place in the records of the contact's groups.</summary>
        public override void RaiseDTOAffectedProperties()
        {
            base.RaiseDTOAffectedProperties();
            Parents.ForEach(g => g.RaiseMembers());
        }

        /// <summary>Takes the server's copy after a save and gives the phone models their saved records.</summary>
        public void SetDTO(Contact dto)
        {
            if (dto == null) return;
            foreach (var phone in PhonesAllMine.OfType<ContactPhone>())
            {
                var saved = dto.Phones?.FirstOrDefault(p => p.Extension == phone.Extension);
                if (saved != null) phone.DTO = saved;
            }
            DTO = dto;
        }

        public override void AddPhone(IPhoneItem phone)
        {
            if (phone is ContactPhone contactPhone)
            {
                if (DTO.Phones == null) DTO.Phones = new List<Communicator.Services.DTO.ContactPhone>();
                if (!DTO.Phones.Contains(contactPhone.DTO)) DTO.Phones.Add(contactPhone.DTO);
            }
            base.AddPhone(phone);
        }

        public override void RemovePhone(IPhoneItem phone)
        {
            if (phone is ContactPhone contactPhone) DTO.Phones?.Remove(contactPhone.DTO);
            base.RemovePhone(phone);
        }
    }
}

namespace Models.Tree.Contacts
{
    /// <summary>What is asked of the user when a phone is made for a custom contact.</summary>
    public class ContactDetails
    {
        public string PhoneName { get; set; }
        public string Extension { get; set; }
        public string Email { get; set; }
        public bool IsMobile { get; set; }
        public bool IsCustomPhone { get; set; }
    }
}
