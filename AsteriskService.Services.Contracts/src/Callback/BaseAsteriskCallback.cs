/*
 * Dispatches AsteriskEvent objects on one dedicated consumer task. Producers add events to a FIFO
 * blocking queue, and the task takes them one at a time. For each event it calls AllEvents, then
 * the handler chain stored for the event's exact runtime type, then the chain stored for
 * AsteriskEvent. Handlers therefore run on that task, in queue order, and not on the thread that
 * added the event. Dispose ends the loop.
 */
using AsteriskService.Services.DTO.Events;
using BackendService.WCF.DataService.Contracts.Callback;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace AsteriskService.Services.Contracts.Callback
{
    public class BaseAsteriskCallback : BaseCallback, IDisposable
    {
        /// <summary>
        /// Maps an event type to its combined handler chain. Lookups use exact types, so a handler
        /// added for an intermediate base type is not found for a derived event.
        /// </summary>
        private ConcurrentDictionary<Type, Delegate> Concurrentdictionary;
        protected BlockingCollection<AsteriskEvent> eventCollection;
        private Task eventHandler;

        public event ExceptionHandler ExceptionHandler;
        public event AsteriskEventHandler<AsteriskEvent> AllEvents;
        private bool stopHandler = false;

        public BaseAsteriskCallback()
        {
            eventCollection = new BlockingCollection<AsteriskEvent>(new ConcurrentQueue<AsteriskEvent>());
            Concurrentdictionary = new ConcurrentDictionary<Type, Delegate>();
            eventHandler = new Task(eventHandlerAction, TaskCreationOptions.LongRunning);
            eventHandler.Start();
        }

        public void AddHandler<T>(AsteriskEventHandler<T> handler) where T : AsteriskEvent
        {
            // The first handler for T is stored as it is; later ones are combined into a multicast
            // delegate that is invoked in the order the handlers were added.
            Concurrentdictionary.AddOrUpdate(typeof(T), handler, (key, currentHandler) => (AsteriskEventHandler<T>)Delegate.Combine((AsteriskEventHandler<T>)currentHandler, handler));
        }

        public void RemoveHandler<T>(AsteriskEventHandler<T> handler) where T : AsteriskEvent
        {
            Delegate currentDelegate;
            if (Concurrentdictionary.TryGetValue(typeof(T), out currentDelegate))
            {
                Concurrentdictionary[typeof(T)] = (AsteriskEventHandler<T>)Delegate.Remove((AsteriskEventHandler<T>)currentDelegate, handler);
            }
        }

        private void eventHandlerAction()
        {
            string stringEvent = "";
            while (!stopHandler)
            {
                try
                {
                    AsteriskEvent e;
                    // Blocks until an event arrives. It returns false only after CompleteAdding
                    // has been called and the queue is empty, and that ends the loop.
                    if (!eventCollection.TryTake(out e, System.Threading.Timeout.Infinite))
                    {
                        break;
                    }
                    stringEvent = e.ToString();
                    if (this.AllEvents != null)
                    {
                        this.AllEvents.DynamicInvoke(e);
                    }
                    Delegate currentDelegate;
                    if (Concurrentdictionary.TryGetValue(e.GetType(), out currentDelegate))
                    {
                        currentDelegate.DynamicInvoke(e);
                    }
                    if (Concurrentdictionary.TryGetValue(typeof(AsteriskEvent), out currentDelegate))
                    {
                        currentDelegate.DynamicInvoke(e);
                    }
                }
                catch (Exception exc)
                {
                    if (this.ExceptionHandler != null)
                    {
                        // DynamicInvoke wraps a handler's exception in a
                        // TargetInvocationException, so the handler's own error is found in the
                        // inner exception.
                        Exception ex = new Exception(stringEvent + " event cannot be handled, " + exc.Message, exc);
                        this.ExceptionHandler(ex);
                    }
                }
            }
        }

        public void Dispose()
        {
            // The loop stops at its next check, so events still queued may be left undispatched,
            // and any later Add on the collection throws.
            this.stopHandler = true;
            eventCollection.CompleteAdding();
        }
    }
}
