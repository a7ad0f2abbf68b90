/*
 * Creates one of four service clients from the interface type the caller asks for, composing it
 * as IxtaViaClient2 does around a ClientBase filled in before any request is made. The second
 * overload also stores credentials and tokens, which become the Authorization header when the
 * HttpClient is first built.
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

            return IxtaViaClient2.Compose<T>(new ClientBase { Timeout = timeoutMilliseconds, WLOperatorID = wlOperatorID }, connectedServer, baseAddress);
        }

        public T CreateClient<T>(Servers connectedServer, string userName, string password, string token = null
            , string refreshToken = null, int wlOperatorID = 1, string baseAddress = null
            , int timeoutMilliseconds = 5000) where T : class
        {

            Type type = typeof(T);
            if (!this._clients.ContainsKey(type))
                throw new System.NotSupportedException();

            return IxtaViaClient2.Compose<T>(new ClientBase { Timeout = timeoutMilliseconds, User = userName, Password = password,
                Token = token, RefreshToken = refreshToken, WLOperatorID = wlOperatorID }, connectedServer, baseAddress);
        }
    }
}
