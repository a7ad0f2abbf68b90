/*
 * Runs the same single-consumer dispatch for AsteriskEventV2. A FIFO blocking queue feeds one
 * long-running task, which calls AllEvents and then only the handler chain registered for the
 * event's exact runtime type. There is no catch-all lookup by the base type.
 */
using AsteriskService.Services.DTO.Events;
using BackendService.WCF.DataService.Contracts.Callback;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace AsteriskService.Services.Contracts.Callback
{
    public class BaseAsteriskCallbackV2 : BaseCallback, IDisposable
    {
        private ConcurrentDictionary<Type, Delegate> Concurrentdictionary;
        protected BlockingCollection<AsteriskEventV2> eventCollection;
        private Task eventHandler;

        public event ExceptionHandler ExceptionHandler;
        public event EventHandler<AsteriskEventV2> AllEvents;
        private bool stopHandler = false;

        public BaseAsteriskCallbackV2()
        {
            eventCollection = new BlockingCollection<AsteriskEventV2>(new ConcurrentQueue<AsteriskEventV2>());
            Concurrentdictionary = new ConcurrentDictionary<Type, Delegate>();
            // The task is started in the constructor, so events added at any point after
            // construction are consumed.
            eventHandler = new Task(eventHandlerAction, TaskCreationOptions.LongRunning);
            eventHandler.Start();
        }

        public void AddHandler<T>(EventHandler<T> handler) where T : AsteriskEventV2
        {
            Concurrentdictionary.AddOrUpdate(typeof(T), handler, (key, currentHandler) => (EventHandler<T>)Delegate.Combine((EventHandler<T>)currentHandler, handler));
        }

        public void RemoveHandler<T>(EventHandler<T> handler) where T : AsteriskEventV2
        {
            Delegate currentDelegate;
            if (Concurrentdictionary.TryGetValue(typeof(T), out currentDelegate))
            {
                // Delegate.Remove drops the last matching occurrence from the chain; if T has no
                // entry, nothing changes.
                Concurrentdictionary[typeof(T)] = (EventHandler<T>)Delegate.Remove((EventHandler<T>)currentDelegate, handler);
            }
        }

        private void eventHandlerAction()
        {
            while (!stopHandler)
            {
                try
                {
                    AsteriskEventV2 e;
                    if (!eventCollection.TryTake(out e, System.Threading.Timeout.Infinite))
                    {
                        break;
                    }
                    if (this.AllEvents != null)
                    {
                        // If this throws, the type-specific handlers are skipped for this event,
                        // and the loop moves on to the next one.
                        this.AllEvents.DynamicInvoke(e);
                    }
                    Delegate currentDelegate;
                    if (Concurrentdictionary.TryGetValue(e.GetType(), out currentDelegate))
                    {
                        currentDelegate.DynamicInvoke(e);
                    }
                }
                catch (Exception exc)
                {
                    if (this.ExceptionHandler != null)
                    {
                        // The exception is passed on as caught, which for a handler error is a
                        // TargetInvocationException from DynamicInvoke. If nothing is subscribed,
                        // the exception is dropped.
                        this.ExceptionHandler(exc);
                    }
                }
            }
        }

        public void Dispose()
        {
            this.stopHandler = true;
            // Completing the collection wakes a blocked TryTake, so the task ends.
            eventCollection.CompleteAdding();
        }
    }
}
