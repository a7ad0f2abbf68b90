/*
 * Defines a rule that runs a program on phone events. It is saved and removed through BaseSaveDTO,
 * so ID 0 adds a rule and a Tombstone deletes it. Its enum-typed fields take their types from the
 * imported RunProgramSettings namespace. Nullable fields mark the optional parts: no phone status,
 * no web-request method, or no order.
 */
using BackendService.Contracts.Enums.RunProgramSettings;
using System.Runtime.Serialization;

namespace Communicator.Services.DTO
{
    /// <summary>
    /// A rule that opens a URL, a file, a script or a web request on phone events matching
    /// its direction and origin, optionally setting a phone status.
    /// </summary>
    [DataContract]
    public class RunProgram : BaseSaveDTO
    {
        [DataMember]
        public int CompanyID { get; set; }

        [DataMember]
        public int EmployeeID { get; set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Nullable, unlike MessageTemplate.Order, so a rule may have no position at all.
        /// </summary>
        [DataMember]
        public int? Order { get; set; }

        [DataMember]
        public bool IsAutomatic { get; set; }

        [DataMember]
        public ProgramType ProgramType { get; set; }

        [DataMember]
        public ScopeType ScopeType { get; set; }

        [DataMember]
        public string Uri { get; set; }

        [DataMember]
        public string Parameter { get; set; }

        [DataMember]
        public UrlExecutionType UrlAction { get; set; }

        [DataMember]
        public PhoneEventDirectionType PhoneEventDirectionType { get; set; }

        [DataMember]
        public PhoneEventOriginType PhoneEventOriginType { get; set; }

        /// <summary>
        /// Null leaves the phone status unchanged when the rule fires.
        /// </summary>
        [DataMember]
        public PhoneStatusType? PhoneStatusType { get; set; }

        /// <summary>
        /// Together with WebRequestHeader and WebRequestBody, this describes the request when the
        /// program is a web request. Null means no method is set.
        /// </summary>
        [DataMember]
        public WebRequestMethodType? WebRequestMethodType { get; set; }

        [DataMember]
        public string WebRequestHeader { get; set; }

        [DataMember]
        public string WebRequestBody { get; set; }

        [DataMember]
        public bool UseTimedExpiration { get; set; }

        /// <summary>
        /// A count of seconds, for example 90 for a minute and a half. It is a plain int beside the
        /// flag rather than a nullable value, so an unset time reads as 0.
        /// </summary>
        [DataMember]
        public int TimedExpirationSec { get; set; }
    }
}
