/*
 * Turns each one-way callback of the communicator service into a .NET event. Before raising it on
 * a thread-pool task, it resets the heartbeat clock inherited from BaseCallback.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using BackendService.WCF.DataService.Contracts.Callback;
using Communicator.Services.DTO;

namespace Communicator.Services.Contracts.CallBack
{
    /// <summary>Raises the service's callbacks as events, each on a worker thread so the service is not held up.</summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class CommunicatorCallback : BaseCallback, ICommunicatorCallback
    {
        public event Action<EmployeeStateEntry> EmployeeStateChangeEvent;
        public event Action<EmployeeStateEntry> EmployeeStateEndEvent;
        public event Action<Contact> ContactUpdateEvent;
        public event Action<int> ContactDeletedEvent;
        public event Action<DefaultExtension> DefaultExtensionEvent;
        public event Action<bool> UpdateEvent;

        public void EmployeeStateChange(EmployeeStateEntry entry)
        {
            Raise(EmployeeStateChangeEvent, entry);
        }

        public void EmployeeStateEnd(EmployeeStateEntry entry)
        {
            Raise(EmployeeStateEndEvent, entry);
        }

        public void ContactUpdate(Contact contact)
        {
            // A null contact raises nothing, and because Raise is skipped it does not reset the
            // heartbeat clock either.
            if (contact != null)
                Raise(ContactUpdateEvent, contact);
        }

        public void ContactDeleted(int contactID)
        {
            Raise(ContactDeletedEvent, contactID);
        }

        public void DefaultExtensionChange(DefaultExtension defaultExtension)
        {
            // As with contacts, a null value raises no event and does not reset the heartbeat
            // clock.
            if (defaultExtension != null)
                Raise(DefaultExtensionEvent, defaultExtension);
        }

        public void Update(bool forceUpdate)
        {
            Raise(UpdateEvent, forceUpdate);
        }

        // Any callback shows the service is alive, as a heartbeat does.
        private void Raise<T>(Action<T> handler, T value)
        {
            ResetHeartbeat();
            // The delegate is captured when the callback arrives, so unsubscribing afterwards does
            // not stop a task that is already queued. Handlers may also run concurrently and out
            // of order.
            if (handler != null)
                Task.Run(() => handler(value));
        }
    }
}
