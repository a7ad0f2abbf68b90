/*
 * Creates one of four service clients from the interface type the caller asks for, instantiating
 * the mapped concrete class and filling in its ClientBase settings before any request is made.
 * Every mapped class must derive from ClientBase, since the result is cast to it. ServerCreator<T>
 * builds the server from the new instance's own ServiceAddress, so that property must be set by
 * the class's constructor. The second overload also stores credentials and tokens, which become
 * the Authorization header when the HttpClient is first built.
 */
using System;
using System.Collections.Generic;
using IxtaVia.Client.AsteriskService;
using IxtaVia.Client.CommunicatorService;
using IxtaVia.Client.Interfaces;

namespace IxtaVia.Client
{
    public class LightClient : ILightClient
    {

        /// <summary>
        /// Maps each supported client interface to the class that implements it; lookups are by
        /// exact type.
        /// </summary>
        readonly Dictionary<Type, Type> _clients = new Dictionary<Type, Type>();

        public LightClient()
        {
            _clients.Add(typeof(IAsteriskRestClient), typeof(AsteriskRestClient));
            _clients.Add(typeof(IAsteriskWebsocketClient), typeof(AsteriskWebsocketClient));
            _clients.Add(typeof(ICommunicatorRestClient), typeof(CommunicatorRestClient));
            _clients.Add(typeof(ICommunicatorWebsocketClient), typeof(CommunicatorWebsocketClient));
        }
        public T CreateClient<T>(Servers connectedServer, int wlOperatorID = 1, string baseAddress = null,
            int timeoutMilliseconds = 5000) where T : class
        {
            Type type = typeof(T);
            // Any type not registered, including the concrete classes themselves, is rejected with
            // NotSupportedException.
            if (!_clients.ContainsKey(type))
                throw new System.NotSupportedException();

            Type typeTmpClient = _clients[type];
            // The true argument lets a non-public parameterless constructor be used.
            T ClientClientSide = Activator.CreateInstance(typeTmpClient, true) as T;
            ((ClientBase)(object)ClientClientSide).Timeout = timeoutMilliseconds;
            ((ClientBase)(object)ClientClientSide).ConnectedServer = IxtaVia.Client.ServerCreator<T>.CreateServer(connectedServer, ((ClientBase)(object)ClientClientSide).ServiceAddress, baseAddress);
            ((ClientBase)(object)ClientClientSide).WLOperatorID = wlOperatorID;
            return ClientClientSide;
        }

        public T CreateClient<T>(Servers connectedServer, string userName, string password, string token = null
            , string refreshToken = null, int wlOperatorID = 1, string baseAddress = null
            , int timeoutMilliseconds = 5000) where T : class
        {

            Type type = typeof(T);
            if (!this._clients.ContainsKey(type))
                throw new System.NotSupportedException();

            Type typeTmpClient = this._clients[type];
            T logicClientSide = Activator.CreateInstance(typeTmpClient, true) as T;
            ((ClientBase)(object)logicClientSide).Timeout = timeoutMilliseconds;
            ((ClientBase)(object)logicClientSide).ConnectedServer = IxtaVia.Client.ServerCreator<T>.CreateServer(connectedServer, ((ClientBase)(object)logicClientSide).ServiceAddress, baseAddress);
            ((ClientBase)(object)logicClientSide).User = userName;
            ((ClientBase)(object)logicClientSide).Password = password;
            ((ClientBase)(object)logicClientSide).Token = token;
            ((ClientBase)(object)logicClientSide).RefreshToken = refreshToken;
            ((ClientBase)(object)logicClientSide).WLOperatorID = wlOperatorID;
            return logicClientSide;
        }
    }
}
