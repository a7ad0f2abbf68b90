using System.ServiceModel;

namespace BackendService.WCF.DataService.Contracts.Callback
{
    /// <summary>
    /// A service that calls its clients back: a subscribed client gets ICallback.Heartbeat every
    /// interval seconds, so it can tell a silent connection from a dead one.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(ICallback))]
    public interface ICallBackService
    {
        [OperationContract(IsOneWay = true)]
        void SubscribeHeartbeat(int interval);

        [OperationContract(IsOneWay = true)]
        void UnsubscribeHeartbeat();
    }
}
