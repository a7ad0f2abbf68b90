/*
 * Callback contract for pushing AsteriskEventV2 batches to clients as one-way calls, so delivery
 * returns no reply or error to the service.
 */
using AsteriskService.Services.DTO.Events;
using BackendService.WCF.DataService.Contracts.Callback;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;

namespace AsteriskService.Services.Contracts.Callback
{
    public interface IAsteriskCallbackV2 : ICallback
    {
        [OperationContract(IsOneWay = true)]
        Task PublishEvents(List<AsteriskEventV2> es);
    }
}
