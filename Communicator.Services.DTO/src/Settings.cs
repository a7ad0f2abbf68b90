/*
 * Holds an employee's settings as a tree. A SettingGroup contains named Settings and child Groups,
 * and each child repeats its parent's Guid in ParentID. XMLSetting carries the same settings in
 * the older form, as one XML text per employee.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Communicator.Services.DTO
{
    /// <summary>A node of an employee's settings tree: named values and child groups.</summary>
    [DataContract]
    public class SettingGroup
    {
        [DataMember]
        public Guid ID { get; set; }

        [DataMember]
        public Guid? ParentID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public List<Setting> Settings { get; set; } = new List<Setting>();

        [DataMember]
        public List<SettingGroup> Groups { get; set; } = new List<SettingGroup>();

        /// <summary>
        /// Returns a group with a fresh random Guid, empty lists and a null ParentID. To nest it,
        /// the caller must add it to a parent's Groups and set ParentID to the parent's ID, because
        /// this method does neither. As a method, it is not part of the data contract.
        /// </summary>
        public static SettingGroup NewGroup(string name)
        {
            return new SettingGroup { ID = Guid.NewGuid(), Name = name };
        }
    }

    [DataContract]
    public class Setting
    {
        [DataMember]
        public Guid ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Every value is kept as text, so numbers or flags must be parsed when read.
        /// </summary>
        [DataMember]
        public string Value { get; set; }
    }

    /// <summary>An employee's settings in the older form: one XML document.</summary>
    [DataContract]
    public class XMLSetting
    {
        [DataMember]
        public int EmployeeID { get; set; }

        [DataMember]
        public string Xml { get; set; }
    }
}
