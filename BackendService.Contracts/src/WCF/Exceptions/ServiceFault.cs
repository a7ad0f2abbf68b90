using System.Runtime.Serialization;

namespace BackendService.WCF.DataService.Contracts.Exceptions
{
    /// <summary>The detail of a FaultException that a service sends when an operation fails.</summary>
    [DataContract]
    public class ServiceFault
    {
        [DataMember]
        public string Message { get; set; }
    }
}
