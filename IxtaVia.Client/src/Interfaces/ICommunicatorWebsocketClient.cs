/*
 * Declares a push connection to the communicator service. Callers connect, subscribe for a company
 * with a callback that receives CommunicatorEvent, and listen on typed events for employee state,
 * contact and default-extension changes.
 */
using Communicator.Services.DTO;
using System;

namespace IxtaVia.Client.Interfaces
{
    public interface ICommunicatorWebsocketClient : IDisposable
    {
        event OnConnected OnConnectedEvent;
        event OnDisonnected OnDisconnectedEvent;
        bool IsConnected { get; }
        void Subscribe(int company, Action<CommunicatorEvent> callback);
        void SubscribeWithCompany(int company, Action<CommunicatorEvent> callback);
        void UnSubscribe();
        void Connect();

        void SetToken(string token);
        void SetCredentials(string user, string password);


        #region Events

        event Action<EmployeeStateEntry> EmployeeStateChangeEvent;

        event Action<EmployeeStateEntry> EmployeeStateEndEvent;

        event Action<Contact> ContactUpdateEvent;

        event Action<DefaultExtension> DefaultExtensionChangeEvent;

        /// <summary>
        /// Deletion reports only an int, whereas ContactUpdateEvent carries the full Contact.
        /// </summary>
        event Action<int> ContactDeletedEvent;

        event Action<bool> OnUpdateEvent;
        #endregion
    }
}
