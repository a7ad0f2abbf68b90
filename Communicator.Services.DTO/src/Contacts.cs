/*
 * Defines two contact trees: custom contact groups that the client edits and speed-dial phone
 * books that are only read. ContactGroup, Contact and ContactPhone derive from BaseSaveDTO, so
 * each carries an ID and a Tombstone and takes part in the save and remove path. They nest as
 * group, then contacts, then phones, and each child also holds its parent's ID. The SpeedDial
 * classes keep the same three levels but have no tombstone, and a SpeedDialPhone keeps several
 * numbers as bare strings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Communicator.Services.DTO
{
    /// <summary>A custom contact group; EmployeeID null makes it shared by the company.</summary>
    [DataContract]
    public class ContactGroup : BaseSaveDTO
    {
        [DataMember]
        public int CompanyID { get; set; }

        [DataMember]
        public int? EmployeeID { get; set; }

        [DataMember]
        public string GroupName { get; set; }

        [DataMember]
        public string GroupKey { get; set; }

        /// <summary>
        /// A Contact nested here is a BaseSaveDTO, so it can be added with ID 0 or deleted by its
        /// Tombstone inside a group save. Objects created by the serializer skip this initializer,
        /// so the list can come in null.
        /// </summary>
        [DataMember]
        public List<Contact> Contacts { get; set; } = new List<Contact>();
    }

    [DataContract]
    public class Contact : BaseSaveDTO
    {
        [DataMember]
        public int CompanyID { get; set; }

        /// <summary>
        /// Repeats the link that nesting in ContactGroup.Contacts already gives, so a contact sent
        /// on its own still names its group.
        /// </summary>
        [DataMember]
        public int ContactGroupID { get; set; }

        [DataMember]
        public string ContactName { get; set; }

        [DataMember]
        public string CustomCompanyName { get; set; }

        [DataMember]
        public string Address { get; set; }

        [DataMember]
        public DateTime? LastEdit { get; set; }

        [DataMember]
        public string LastEditUser { get; set; }

        /// <summary>
        /// Phones nest the same way contacts nest in groups: ContactPhone.ContactID points back to
        /// the owning Contact's ID.
        /// </summary>
        [DataMember]
        public List<ContactPhone> Phones { get; set; } = new List<ContactPhone>();
    }

    [DataContract]
    public class ContactPhone : BaseSaveDTO
    {
        [DataMember]
        public int CompanyID { get; set; }

        [DataMember]
        public int ContactID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Extension { get; set; }

        [DataMember]
        public string Email { get; set; }

        /// <summary>
        /// A single flag, unlike the two-valued PhoneType enum used by PhoneNumber.
        /// </summary>
        [DataMember]
        public bool IsMobile { get; set; }
    }

    [DataContract]
    public class SpeedDialPhoneBook
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string GroupName { get; set; }

        [DataMember]
        public List<SpeedDialContact> Contacts { get; set; } = new List<SpeedDialContact>();
    }

    [DataContract]
    public class SpeedDialContact
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public List<SpeedDialPhone> Phones { get; set; } = new List<SpeedDialPhone>();
    }

    [DataContract]
    public class SpeedDialPhone
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Numbers are bare strings with no fixed or mobile tag, unlike PhoneItem.PhoneNumbers.
        /// </summary>
        [DataMember]
        public List<string> Numbers { get; set; } = new List<string>();
    }
}
