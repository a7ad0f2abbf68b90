/*
 * Defines the serialized shapes of a company, its locations and employees, a signed-in user's
 * token pair, functions, translation lines and holidays. Only the properties marked [DataMember]
 * go over the wire. Records refer to each other by integer ID: CompanyLocation.CompanyID and
 * Employee.CompanyID hold a Company's ID. None of these classes derive from BaseSaveDTO, so they
 * have no Tombstone and are not among its known types.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Communicator.Services.DTO
{
    [DataContract]
    public class Company
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int WLOperatorID { get; set; }
    }

    [DataContract]
    public class CompanyLocation
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int CompanyID { get; set; }

        [DataMember]
        public string Name { get; set; }
    }

    /// <summary>A user of the system. Functions names the Models.Functions rights the user holds.</summary>
    [DataContract]
    public class Employee
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int CompanyID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Email { get; set; }

        /// <summary>
        /// The initializer runs only for objects built in code. The data-contract serializer
        /// creates objects without running initializers, so a deserialized Employee whose data
        /// lacks this member has null here.
        /// </summary>
        [DataMember]
        public List<CompanyLocation> CompanyLocations { get; set; } = new List<CompanyLocation>();

        /// <summary>
        /// A single entry rather than a list, so an Employee carries at most one state period, and
        /// nothing here sets it.
        /// </summary>
        [DataMember]
        public EmployeeStateEntry StateEntry { get; set; }

        /// <summary>
        /// Rights are plain strings, not Function IDs, so they compare by exact text.
        /// </summary>
        [DataMember]
        public List<string> Functions { get; set; } = new List<string>();
    }

    [DataContract]
    public class User
    {
        [DataMember]
        public string AuthToken { get; set; }

        [DataMember]
        public string RefreshToken { get; set; }
    }

    [DataContract]
    public class Function
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string Name { get; set; }
    }

    [DataContract]
    public class TranslationLine
    {
        [DataMember]
        public string Language { get; set; }

        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public string Text { get; set; }
    }

    [DataContract]
    public class Holiday
    {
        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public string HolidayName { get; set; }
    }
}
