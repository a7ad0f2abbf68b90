/*
 * Adapts the switchboard phone book and speed-dial DTOs to the contact tree. A PhonebookContact
 * keeps one PhonebookPhone per entry of its DTO's phone list, building them in the constructor and
 * syncing them again whenever RaiseDTOAffectedProperties runs. A SpeedDialPhone dials its first
 * number. Every setter writes straight into the DTO and then raises property change.
 */
using System.Collections.Generic;
using System.Linq;
using Communicator.Services.DTO;
using Models.Tree.Abstract;

namespace Models
{
    /// <summary>A contact of a switchboard phone book group; its phones are the ones its DTO lists.</summary>
    public class PhonebookContact : AbstractContact<Contact>
    {
        public PhonebookContact(Contact dto, IDataContext dataContext) : base(dto, dataContext)
        {
            SyncPhones();
        }

        public override int ID => DTO.ID;

        public override string Name { get => DTO.ContactName; set { DTO.ContactName = value; RaisePropertyChanged(); } }

        /// <summary>Also brings the phones in line with the DTO's phone list (a changed contact arrives with a new list).</summary>
        public override void RaiseDTOAffectedProperties()
        {
            // Phones are synced first, so the phone set already matches the new DTO when the base
            // raise runs.
            SyncPhones();
            base.RaiseDTOAffectedProperties();
        }

        private void SyncPhones()
        {
            // A null DTO or phone list counts as empty, which removes every phone book phone.
            var dtoPhones = DTO?.Phones ?? new List<Communicator.Services.DTO.ContactPhone>();
            // Only PhonebookPhone items take part, and other phones of the contact stay. The list
            // is copied, so removing phones does not disturb the loops.
            var phones = PhonesAllMine.OfType<PhonebookPhone>().ToList();
            foreach (var phone in phones.Where(p => !dtoPhones.Contains(p.DTO))) RemovePhone(phone);
            // Phones whose DTO left the list are removed, and entries that no phone wraps get a
            // new one; matches are kept as they are. Example: phones for B and C with a list of A
            // and B removes C, adds A and keeps B.
            foreach (var dtoPhone in dtoPhones.Where(d => phones.All(p => p.DTO != d))) AddPhone(new PhonebookPhone(dtoPhone, DataContext));
        }
    }

    /// <summary>A number of a phone book contact.</summary>
    public class PhonebookPhone : AbstractPhoneItem<Communicator.Services.DTO.ContactPhone>
    {
        public PhonebookPhone(Communicator.Services.DTO.ContactPhone dto, IDataContext dataContext) : base(dto, dataContext)
        {
            IsCustomPhone = true;
        }

        public override string Name { get => DTO.Name; set { DTO.Name = value; RaisePropertyChanged(); } }
        public override string Extension { get => DTO.Extension; set { DTO.Extension = value; RaisePropertyChanged(); } }
        public override string Email { get => DTO.Email; set { DTO.Email = value; RaisePropertyChanged(); } }
        public override bool IsMobile { get => DTO.IsMobile; set { DTO.IsMobile = value; RaisePropertyChanged(); } }
        public override string Mobile => DTO.IsMobile ? DTO.Extension : null;
    }

    /// <summary>A contact of a speed-dial phone book.</summary>
    public class SpeedDialContact : AbstractContact<Communicator.Services.DTO.SpeedDialContact>
    {
        public SpeedDialContact(Communicator.Services.DTO.SpeedDialContact dto, IDataContext dataContext) : base(dto, dataContext)
        {
        }

        public override int ID => DTO.ID;

        public override string Name { get => DTO.Name; set { DTO.Name = value; RaisePropertyChanged(); } }

        public override bool IsSpeedDialContact => true;
    }

    /// <summary>A speed-dial entry; it is dialled on its first number.</summary>
    public class SpeedDialPhone : AbstractPhoneItem<Communicator.Services.DTO.SpeedDialPhone>
    {
        public SpeedDialPhone(Communicator.Services.DTO.SpeedDialPhone dto, IDataContext dataContext) : base(dto, dataContext)
        {
        }

        /// <summary>
        /// Null when the list is null or has no numbers.
        /// </summary>
        public string FirstNumber => DTO.Numbers?.FirstOrDefault();

        public override string Name { get => DTO.Name; set { DTO.Name = value; RaisePropertyChanged(); } }

        /// <summary>The first number; setting it replaces the first number.</summary>
        public override string Extension
        {
            get => FirstNumber;
            set
            {
                if (DTO.Numbers == null) DTO.Numbers = new List<string>();
                // Only the first entry is written and later numbers stay, so [100, 200] set to 300
                // gives [300, 200].
                if (DTO.Numbers.Count == 0) DTO.Numbers.Add(value);
                else DTO.Numbers[0] = value;
                RaisePropertyChanged();
                // FirstNumber reads the same entry, so its binding is refreshed too.
                RaisePropertyChanged(nameof(FirstNumber));
            }
        }

        public override bool IsSpeedDial => true;
    }
}
