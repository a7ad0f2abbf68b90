/*
 * Defines the company's telephony records: phone items, queues, conference rooms and their
 * callers, softphone SIP accounts, mobile numbers, switch boxes, the older phone schedules,
 * vehicles and click-through IDs. The extension field has different types across these classes. It
 * is a string in PhoneItem, ConfrenceGroup, Softphone, SIPExtension and DeepdeskInfos, an int in
 * DefaultExtension, Queue and PhoneSchedule, and a decimal in SwitchBox. Matching records across
 * them therefore needs parsing, and the numeric forms cannot keep leading zeros. Only SwitchBox
 * derives from BaseSaveDTO and so goes through the save path with a Tombstone.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Communicator.Services.DTO
{
    /// <summary>
    /// Fixed is 0, the enum's default, so a PhoneNumber whose PhoneType is never set counts as
    /// Fixed.
    /// </summary>
    public enum PhoneType
    {
        Fixed,
        Mobile
    }

    [DataContract]
    public class PhoneNumber
    {
        [DataMember]
        public string Number { get; set; }

        [DataMember]
        public PhoneType PhoneType { get; set; }
    }

    /// <summary>
    /// A phone of the company: an extension (with the employee owning it, if any), a DDI number
    /// (Number) that rings an extension, a speed dial or an external mobile.
    /// </summary>
    [DataContract]
    public class PhoneItem
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int CompanyID { get; set; }

        [DataMember]
        public int? EmployeeID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Extension { get; set; }

        [DataMember]
        public string Number { get; set; }

        [DataMember]
        public string Email { get; set; }

        /// <summary>
        /// Each entry pairs a number with its kind. Number above holds the single DDI number, while
        /// these are the further numbers.
        /// </summary>
        [DataMember]
        public List<PhoneNumber> PhoneNumbers { get; set; } = new List<PhoneNumber>();

        [DataMember]
        public bool IsDefault { get; set; }

        /// <summary>
        /// The kinds of item are separate flags, not one enum, and the class itself does not keep
        /// them exclusive.
        /// </summary>
        [DataMember]
        public bool IsDDI { get; set; }

        [DataMember]
        public bool IsSpeeddial { get; set; }

        [DataMember]
        public bool IsExternalMobile { get; set; }

        [DataMember]
        public bool AllowAll { get; set; }
    }

    /// <summary>Tells that the employee's default extension (the phone the employee is called on) changed.</summary>
    [DataContract]
    public class DefaultExtension
    {
        [DataMember]
        public int CompanyID { get; set; }

        [DataMember]
        public int EmployeeID { get; set; }

        /// <summary>
        /// An int, while PhoneItem.Extension is a string. For example, extension "0201" arrives
        /// here as 201.
        /// </summary>
        [DataMember]
        public int Extension { get; set; }
    }

    [DataContract]
    public class Queue
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int CompanyID { get; set; }

        /// <summary>
        /// An int, unlike the string extensions of PhoneItem and SIPExtension.
        /// </summary>
        [DataMember]
        public int Extension { get; set; }

        [DataMember]
        public string Name { get; set; }
    }

    [DataContract]
    public class ConfrenceGroup
    {
        [DataMember]
        public int CompanyID { get; set; }

        [DataMember]
        public string Extension { get; set; }
    }

    /// <summary>A caller (Number, Name) in the conference room ConfrenceID on Channel.</summary>
    [DataContract]
    public class Confrence
    {
        [DataMember]
        public int CompanyID { get; set; }

        /// <summary>
        /// A string key shared by every caller in the same room: two Confrence records with equal
        /// ConfrenceID are two callers in one room, each on its own Channel.
        /// </summary>
        [DataMember]
        public string ConfrenceID { get; set; }

        [DataMember]
        public int WLOperatorID { get; set; }

        [DataMember]
        public string Number { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Channel { get; set; }
    }

    /// <summary>The SIP account the softphone registers with for Extension.</summary>
    [DataContract]
    public class Softphone
    {
        [DataMember]
        public string Extension { get; set; }

        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string Server { get; set; }

        /// <summary>
        /// An int next to the string Server. Together the two give the host and port the account
        /// registers with.
        /// </summary>
        [DataMember]
        public int Port { get; set; }
    }

    [DataContract]
    public class SIPExtension
    {
        [DataMember]
        public int CompanyID { get; set; }

        [DataMember]
        public string Extension { get; set; }

        [DataMember]
        public string Name { get; set; }
    }

    [DataContract]
    public class MobileNumber
    {
        [DataMember]
        public int ID { get; set; }

        /// <summary>
        /// Nullable, so a mobile number can exist without an owning employee.
        /// </summary>
        [DataMember]
        public int? EmployeeID { get; set; }

        [DataMember]
        public string Number { get; set; }
    }

    [DataContract]
    public class SwitchBox : BaseSaveDTO
    {
        [DataMember]
        public int CompanyID { get; set; }

        /// <summary>
        /// A decimal, unlike every other extension field here, so it must be converted before it is
        /// compared with the string or int forms.
        /// </summary>
        [DataMember]
        public decimal Extension { get; set; }

        [DataMember]
        public string Name { get; set; }
    }

    /// <summary>A planned phone action on Extension (the older schedule form).</summary>
    [DataContract]
    public class PhoneSchedule
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int Extension { get; set; }

        /// <summary>
        /// Holds the ID of the action to run, not the action itself, and there are no parameter
        /// values here, unlike the newer schedule actions.
        /// </summary>
        [DataMember]
        public int PhoneActionID { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public DateTime? EndTime { get; set; }
    }

    [DataContract]
    public class TTVehicle
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int CompanyID { get; set; }

        [DataMember]
        public string Name { get; set; }
    }

    /// <summary>Deepdesk's id for the user of Extension, which the click function passes on.</summary>
    [DataContract]
    public class DeepdeskInfos
    {
        [DataMember]
        public int EmployeeID { get; set; }

        [DataMember]
        public string Extension { get; set; }

        [DataMember]
        public string DeepdeskID { get; set; }
    }
}
