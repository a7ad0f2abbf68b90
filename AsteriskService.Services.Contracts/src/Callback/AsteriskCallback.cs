/*
 * Receives batches of AsteriskEvent objects over the callback and adds each one, in list order, to
 * the eventCollection queue inherited from BaseAsteriskCallback, whose consumer task dispatches
 * them. It then runs the inherited ResetHeartbeat on a new thread.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.ServiceModel;
using AsteriskService.Services.DTO.Events;
using System.ServiceModel.Channels;
using AsteriskService.Services.DTO;
using System.ServiceModel.Description;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Concurrent;

namespace AsteriskService.Services.Contracts.Callback
{
    public delegate void AsteriskEventHandler<T>(T e) where T : AsteriskEvent;

    [CallbackBehavior(UseSynchronizationContext = false)]
    public class AsteriskCallback : BaseAsteriskCallback, Contracts.Callback.IAsteriskCallback
    {
        public async Task PublishEvents(List<AsteriskEvent> es)
        {
            foreach (var e in es)
            {
                this.eventCollection.Add(e);
            }

            // A background thread does not keep the process alive.
            Thread resetThread = new Thread(this.ResetHeartbeat);
            resetThread.IsBackground = true;
            resetThread.Start();
        }
    }
}
