/*
 * Receives AsteriskEventV2 batches and adds each event, in list order, to the inherited queue for
 * the base class's consumer task. It then starts ResetHeartbeat on a separate background thread,
 * so the method returns without waiting for it.
 */
using AsteriskService.Services.DTO.Events;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;

namespace AsteriskService.Services.Contracts.Callback
{
    public delegate void EventHandler<T>(T e) where T : AsteriskEventV2;

    [CallbackBehavior(UseSynchronizationContext = false)]
    public class AsteriskCallbackV2 : BaseAsteriskCallbackV2, Contracts.Callback.IAsteriskCallbackV2
    {
        public async Task PublishEvents(List<AsteriskEventV2> es)
        {
            foreach (var e in es)
            {
                this.eventCollection.Add(e);
            }

            Thread resetThread = new Thread(this.ResetHeartbeat);
            resetThread.IsBackground = true;
            resetThread.Start();
        }
    }
}
