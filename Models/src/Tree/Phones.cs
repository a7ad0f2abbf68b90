/*
 * Adapts three kinds of phone record to the tree's common phone model: exchange phones,
 * custom-contact numbers and reseller mobile subscriptions. Each class subclasses
 * AbstractPhoneItem over its own DTO type and maps the shared properties onto that record's
 * fields, so an edit writes straight into the DTO and raises a change notice. Exchange phones also
 * work out their mobile number from the record and their DDI numbers from the other loaded phones.
 */
using System.Collections.Generic;
using System.Linq;
using ResellerSystem.Contracts.DTOs;
using Models.Tree.Abstract;

namespace Models
{
    /// <summary>A phone of the company exchange: extension, DDI number, external or shared mobile.</summary>
    public class PhoneItem1 : AbstractPhoneItem<Communicator.Services.DTO.PhoneItem>
    {
        public PhoneItem1(Communicator.Services.DTO.PhoneItem dto, IDataContext dataContext) : base(dto, dataContext)
        {
            IsDefault = dto.IsDefault;
        }

        public override string Name
        {
            // A blank or whitespace-only name shows the extension instead, so a phone with no name
            // and extension 204 is listed as 204.
            get => string.IsNullOrWhiteSpace(DTO.Name) ? DTO.Extension : DTO.Name;
            set { DTO.Name = value; RaisePropertyChanged(); }
        }

        public override string Extension
        {
            get => DTO.Extension;
            set { DTO.Extension = value; RaisePropertyChanged(); }
        }

        public override string Email
        {
            get => DTO.Email;
            set { DTO.Email = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// The first number typed Mobile wins. Without one, an external mobile falls back to its
        /// Number, then its Extension. Any other phone has no mobile (null).
        /// </summary>
        public override string Mobile =>
            DTO.PhoneNumbers?.FirstOrDefault(n => n.PhoneType == Communicator.Services.DTO.PhoneType.Mobile)?.Number
            ?? (DTO.IsExternalMobile ? DTO.Number ?? DTO.Extension : null);

        public override bool IsMobile
        {
            // An external mobile counts as mobile even when it has no Mobile-typed entry.
            get => DTO.IsExternalMobile || (DTO.PhoneNumbers?.Any(n => n.PhoneType == Communicator.Services.DTO.PhoneType.Mobile) ?? false);
            set
            {
                // Returning on an unchanged value keeps a second true from adding a duplicate
                // Mobile entry.
                if (value == IsMobile) return;
                if (DTO.PhoneNumbers == null) DTO.PhoneNumbers = new List<Communicator.Services.DTO.PhoneNumber>();
                // Turning on adds one Mobile-typed entry holding the phone's Number, or its
                // Extension when Number is null. Turning off removes every Mobile-typed entry.
                if (value) DTO.PhoneNumbers.Add(new Communicator.Services.DTO.PhoneNumber { Number = DTO.Number ?? DTO.Extension, PhoneType = Communicator.Services.DTO.PhoneType.Mobile });
                else DTO.PhoneNumbers.RemoveAll(n => n.PhoneType == Communicator.Services.DTO.PhoneType.Mobile);
                RaisePropertyChanged();
            }
        }
        public override bool IsDDINumber => DTO.IsDDI;
        public override bool IsSpeedDial => DTO.IsSpeeddial;
        public override bool IsExternalMobile => DTO.IsExternalMobile;

        /// <summary>A mobile every employee may send SMS from.</summary>
        public bool SMSGateWay => IsMobile && (SharedPhone || DTO.AllowAll);

        /// <summary>A DDI's own number; for an extension, the numbers of the DDIs that ring it.</summary>
        public override List<string> DDINumbers
        {
            get
            {
                // A DDI with no number yields an empty list rather than a list holding an empty
                // string.
                if (IsDDINumber) return string.IsNullOrEmpty(DTO.Number) ? new List<string>() : new List<string> { DTO.Number };
                // An extension collects the DDINumbers of every other DDI phone whose Extension
                // equals its own, without duplicates. For example, two DDIs pointing at extension
                // 204 with numbers A and B give [A, B]. Without a data context the list is empty.
                return DataContext?.PhoneItems.Where(p => p.IsDDINumber && p != this && p.Extension == Extension)
                    .SelectMany(p => p.DDINumbers).Distinct().ToList() ?? new List<string>();
            }
        }
    }

    /// <summary>A number of a custom contact.</summary>
    public class ContactPhone : AbstractPhoneItem<Communicator.Services.DTO.ContactPhone>
    {
        public ContactPhone(Communicator.Services.DTO.ContactPhone dto, IDataContext dataContext) : base(dto, dataContext)
        {
            // Each contact number is flagged as custom as soon as it is made.
            IsCustomPhone = true;
        }

        public override string Name { get => DTO.Name; set { DTO.Name = value; RaisePropertyChanged(); } }
        public override string Extension { get => DTO.Extension; set { DTO.Extension = value; RaisePropertyChanged(); } }
        public override string Email { get => DTO.Email; set { DTO.Email = value; RaisePropertyChanged(); } }
        public override bool IsMobile { get => DTO.IsMobile; set { DTO.IsMobile = value; RaisePropertyChanged(); } }
        /// <summary>
        /// For a number marked mobile, the value stored as Extension doubles as the mobile number;
        /// otherwise the result is null.
        /// </summary>
        public override string Mobile => DTO.IsMobile ? DTO.Extension : null;
    }
}

namespace Models.Tree.Phones
{
    /// <summary>A mobile subscription the reseller system holds for an employee.</summary>
    public class ReselleMobilePhone : AbstractPhoneItem<ResellerMobileDTO>
    {
        public ReselleMobilePhone(ResellerMobileDTO dto, IDataContext dataContext) : base(dto, dataContext)
        {
            // Every reseller subscription is a mobile. The flag is set here through the base
            // setter, since this class does not override it.
            IsMobile = true;
        }

        public override string Name { get => DTO.Name; set { DTO.Name = value; RaisePropertyChanged(); } }
        /// <summary>
        /// The subscription's number serves as both Extension and Mobile, so editing Extension
        /// changes Mobile too.
        /// </summary>
        public override string Extension { get => DTO.Number; set { DTO.Number = value; RaisePropertyChanged(); } }
        public override string Mobile => DTO.Number;
        public override bool IsExternalMobile => true;
    }
}
