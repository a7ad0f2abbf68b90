/*
 * Wraps a generic websocket client for communicator events, turning named server notifications
 * into typed .NET events and passing on connection changes. The constructor binds each public
 * notification event to a server notification name and hooks the base client's connect and
 * disconnect events. The subscribe and unsubscribe methods each build a SocketMessage naming a
 * server function and hand it to the base client. Connect, credentials and token are passed
 * straight through, so the socket and its state live only in the injected base client.
 */
using Communicator.Services.DTO;
using IxtaVia.Client.Base;
using IxtaVia.Client.Interfaces;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Policy;

namespace IxtaVia.Client.CommunicatorService
{
    internal sealed class CommunicatorWebsocketClient : ICommunicatorWebsocketClient, IDisposable
    {
        public string DefaultServiceAddress => $"api/CommunicatorService/SocketCallback/v1/";


        /// <summary>
        /// Injected and shared by every member; this class keeps no connection state of its own, so
        /// IsConnected and all sends go through it.
        /// </summary>
        private readonly BaseWebsocketClient<CommunicatorEvent> baseWebsocketClient;

        public bool IsConnected => baseWebsocketClient.IsConnected;

        /// <summary>
        /// Eventhandler for Employee State Changes
        /// </summary>
        public event Action<EmployeeStateEntry> EmployeeStateChangeEvent;

        /// <summary>
        /// Eventhandler for both CompanyContact add and edit
        /// </summary>
        public event Action<Contact> ContactUpdateEvent;

        /// <summary>
        /// Eventhandler for DefaultExtension changes
        /// </summary>
        public event Action<DefaultExtension> DefaultExtensionChangeEvent;

        /// <summary>
        /// Eventhandler for deleting Contacts
        /// </summary>
        public event Action<int> ContactDeletedEvent;

        /// <summary>
        /// Eventhandler for updates
        /// </summary>
        public event Action<bool> OnUpdateEvent;

        /// <summary>
        /// Eventhandler for notifying that an EmployeeState will end soon
        /// </summary>
        public event Action<EmployeeStateEntry> EmployeeStateEndEvent;

        /// <summary>
        /// Eventhandler to check if websocket is connected.
        /// </summary>
        public event OnConnected OnConnectedEvent;

        /// <summary>
        /// Eventhandler to check if websocket is disconnected.
        /// </summary>
        public event OnDisonnected OnDisconnectedEvent;

        public CommunicatorWebsocketClient(BaseWebsocketClient<CommunicatorEvent> baseWebsocketClient)
        {
            this.baseWebsocketClient = baseWebsocketClient;

            // Each call pairs the name of an event on this instance with the server notification
            // string it should raise; nameof keeps the first argument matched to the event if the
            // event is renamed, while the second is a plain string.
            baseWebsocketClient.BindNotifyEvent(nameof(EmployeeStateChangeEvent), "NotifyEmployeeStateChange", this);
            baseWebsocketClient.BindNotifyEvent(nameof(ContactUpdateEvent), "NotifyContactChanged", this);
            baseWebsocketClient.BindNotifyEvent(nameof(DefaultExtensionChangeEvent), "NotifyDefaultExtensionChanged", this);
            baseWebsocketClient.BindNotifyEvent(nameof(ContactDeletedEvent), "NotifyContactDeleted", this);
            baseWebsocketClient.BindNotifyEvent(nameof(OnUpdateEvent), "NotifyUpdate", this);
            baseWebsocketClient.BindNotifyEvent(nameof(EmployeeStateEndEvent), "NotifyEmployeeStateEnding", this);

            // Re-raises the base client's connection events through this class's own events, so
            // callers never need the base client.
            baseWebsocketClient.OnConnectedEvent += BaseWebsocketClient_OnConnectedEvent;
            baseWebsocketClient.OnDisconnectedEvent += BaseWebsocketClient_OnDisconnectedEvent;
        }

  

        /// <summary>
        /// Sends the "Subscribe" function with no parameters; the callback is handed to the base
        /// client together with the message.
        /// </summary>
        public void Subscribe(int company, Action<CommunicatorEvent> callback)
        {
            SocketMessage socketMessage = new()
            {
                Function = "Subscribe",
                Parameters = null,
            };

            baseWebsocketClient.SubscribeToService(socketMessage, callback);
        }

        public void SubscribeWithCompany(int company, Action<CommunicatorEvent> callback)
        {
            SocketMessage socketMessage;

            // The server parameter takes a list, so the single company is wrapped, for example
            // company 7 gives Companies = [7].
            List<int> companies = new List<int>();
            companies.Add(company);

            socketMessage = new()
            {
                Function = "SubscribeWithCompany",
                Parameters = new BackendService.Contracts.Socket.CommunicatorSocketParameter
                {
                    Companies = companies
                }
            };

            baseWebsocketClient.SubscribeToService(socketMessage, callback);
        }

        public void UnSubscribe()
        {
            SocketMessage socketMessage = new()
            {
                Function = "Unsubscribe",
                Parameters = null,
            };

            // Mirrors Subscribe with an "Unsubscribe" message and no parameters, but passes no
            // callback.
            baseWebsocketClient.UnsubscribeToService(socketMessage);
        }

        public void Connect()
        {
            baseWebsocketClient.Connect();
        }

        /// <summary>
        /// Eventhandler to check if websocket is connected.
        /// </summary>
        void BaseWebsocketClient_OnConnectedEvent()
        {
            // Null-conditional invoke so a connection change with no subscribers does not throw.
            OnConnectedEvent?.Invoke();
        }

        /// <summary>
        /// Eventhandler to check if websocket is disconnected.
        /// </summary>
        void BaseWebsocketClient_OnDisconnectedEvent()
        {
            OnDisconnectedEvent?.Invoke();
        }

        /// <summary>
        /// Credentials and token are stored by the base client; this class only forwards them.
        /// </summary>
        public void SetCredentials(string user, string password) => baseWebsocketClient.SetCredentials(user, password);
        public void SetToken(string token) => baseWebsocketClient.SetToken(token);

        /// <summary>
        /// Releases nothing itself; the injected base client is not disposed here.
        /// </summary>
        public void Dispose()
        {
  
        }
    }
}
