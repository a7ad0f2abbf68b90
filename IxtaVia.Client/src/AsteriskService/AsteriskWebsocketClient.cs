/*
 * Adapts a BaseWebsocketClient of AsteriskEvent to the Asterisk socket contract by turning company
 * lists and event types into SocketMessage requests. Subscribe sends SubscribeWithCompany along
 * with the callback for events. UnSubscribe sends UnSubscribeWithCompany with companies only. The
 * constructor attaches handlers that re-raise the base client's connect and disconnect events, and
 * Connect, credentials and token are forwarded unchanged.
 */
using System;
using System.Linq;
using IxtaVia.Client.Base;

namespace IxtaVia.Client.AsteriskService
{
    using global::AsteriskService.Services.DTO;
    using global::AsteriskService.Services.DTO.Events;
    using Interfaces;

    internal sealed class AsteriskWebsocketClient : IAsteriskWebsocketClient, IDisposable
    {
        private readonly BaseWebsocketClient<AsteriskEvent> baseWebsocketClient;

        public event OnConnected OnConnectedEvent;

        public event OnDisonnected OnDisconnectedEvent;

        public bool IsConnected => baseWebsocketClient.IsConnected;

        public string DefaultServiceAddress => "api/AsteriskService/SocketCallback/v1/";

        /// <summary>
        /// Nothing checks the argument, so a null base client throws NullReferenceException at the
        /// first handler attachment.
        /// </summary>
        public AsteriskWebsocketClient(BaseWebsocketClient<AsteriskEvent> baseWebsocketClient)
        {
            this.baseWebsocketClient = baseWebsocketClient;
            this.baseWebsocketClient.OnConnectedEvent += this.BaseWebsocketClient_OnConnectedEvent;
            this.baseWebsocketClient.OnDisconnectedEvent += this.BaseWebsocketClient_OnDisconnectedEvent;
        }

        /// <summary>
        /// Event types are sent by simple Type.Name, so typeof(Foo) becomes "Foo" and the namespace
        /// is dropped. A null events array sends a null list, while a null companies array throws
        /// from ToList.
        /// </summary>
        public void Subscribe(int[] companies, Type[] events, Action<AsteriskEvent> callback)
        {
            var message = new SocketMessage
            {
                Function = "SubscribeWithCompany",
                Parameters = new AsteriskServiceParameter
                {
                    Companies = companies.ToList(),
                    Events = events == null ? null : events.Select(ev => ev.Name).ToList(),
                },
            };
            this.baseWebsocketClient.SubscribeToService(message, callback);
        }

        /// <summary>
        /// Sends companies only and leaves Events null.
        /// </summary>
        public void UnSubscribe(int[] companies)
        {
            var message = new SocketMessage
            {
                Function = "UnSubscribeWithCompany",
                Parameters = new AsteriskServiceParameter
                {
                    Companies = companies.ToList(),
                }
            };
            this.baseWebsocketClient.UnsubscribeToService(message);
        }

        private void BaseWebsocketClient_OnConnectedEvent()
        {
            // The null-conditional call makes a connect with no subscribers a no-op.
            this.OnConnectedEvent?.Invoke();
        }

        private void BaseWebsocketClient_OnDisconnectedEvent()
        {
            this.OnDisconnectedEvent?.Invoke();
        }

        public void SetCredentials(string user, string password)
        {
            this.baseWebsocketClient.SetCredentials(user, password);
        }

        public void SetToken(string token)
        {
            this.baseWebsocketClient.SetToken(token);
        }
        /// <summary>
        /// Leaves the handlers attached and the base client undisposed.
        /// </summary>
        public void Dispose()
        {
            return;
        }

        public void Connect()
        {
            this.baseWebsocketClient.Connect();
        }
    }
}
