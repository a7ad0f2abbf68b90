/*
 * Callback contract: a one-way heartbeat the service sends to subscribed clients.
 */
using System.ServiceModel;

namespace BackendService.WCF.DataService.Contracts.Callback
{
    public interface ICallback
    {
        [OperationContract(IsOneWay = true)]
        void Heartbeat();
    }
}
