using System.ServiceModel;

namespace BackendService.WCF.DataService.Contracts.Callback
{
    [ServiceContract]
    public interface IWCFService
    {
        /// <summary>Answers true while the service is up; a client calls it to test its channel.</summary>
        [OperationContract]
        bool Ping();
    }
}
