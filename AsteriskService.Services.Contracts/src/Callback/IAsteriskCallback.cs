/*
 * Callback contract through which the service pushes AsteriskEvent batches to clients. The call is
 * one-way, so the service gets no reply or error back.
 */
using AsteriskService.Services.DTO.Events;
using BackendService.WCF.DataService.Contracts.Callback;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;

namespace AsteriskService.Services.Contracts.Callback
{
    public interface IAsteriskCallback : ICallback
    {
        [OperationContract(IsOneWay = true)]
        Task PublishEvents(System.Collections.Generic.List<AsteriskEvent> es);

    }
}
