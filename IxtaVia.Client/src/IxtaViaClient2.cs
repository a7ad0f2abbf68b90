/*
 * Builds service clients in two ways. The instance CreateClient composes a client in layers: it
 * makes a ClientBase around an optional HttpClient, wraps it in a RestClient or a typed websocket
 * base client, and wraps that in the service client. It then sets ConnectedServer on the shared
 * ClientBase from the service client's DefaultServiceAddress. Because the ClientBase builds its
 * HttpClient lazily, the base address still takes effect, provided nothing reads HttpClient
 * earlier. The static CreateClient composes a mapped client the same way on a Custom server at
 * baseAddress; both static tables are filled once, in the static constructor.
 */
using AsteriskService.Services.DTO.Events;
using BackendService.Contracts;
using Communicator.Services.DTO;
using IxtaVia.Client.AsteriskService;
using IxtaVia.Client.Base;
using IxtaVia.Client.CommunicatorService;
using IxtaVia.Client.Interfaces;
using System;
using System.Collections.Generic;
using System.Net.Http;


namespace IxtaVia.Client
{
    public class IxtaViaClient2 : IIxtaViaClient
    {
        /// <summary>
        /// Client interface to implementing class, read only by the static CreateClient.
        /// </summary>
        private static readonly Dictionary<Type, Type> _clients;
        /// <summary>
        /// Server2 value to host record, filled in the static constructor.
        /// </summary>
        private static readonly Dictionary<Server2, Host> _servers;
        static IxtaViaClient2()
        {
            _clients = new Dictionary<Type, Type>();
            _servers = new Dictionary<Server2, Host>();
            // Both fill methods use Add, so they must run only once; the static constructor
            // guarantees that.
            CreateServers();
            CreateClients();
        }

        private static void CreateServers()
        {
            _servers.Add(Server2.Win9, new Host { Name = Server2.Win9, Address = "win9.zalmenix.example" });
            _servers.Add(Server2.Win11, new Host { Name = Server2.Win11, Address = "win11.zalmenix.example" });
            _servers.Add(Server2.win_test01, new Host { Name = Server2.win_test01, Address = "win-test01.zalmenix.example" });
            _servers.Add(Server2.Win13, new Host { Name = Server2.Win13, Address = "win13.zalmenix.example" });
            _servers.Add(Server2.Win15, new Host { Name = Server2.Win15, Address = "win15.zalmenix.example" });
            _servers.Add(Server2.Win16, new Host { Name = Server2.Win16, Address = "win16.zalmenix.example" });
            _servers.Add(Server2.CommunicatorProd01, new Host { Name = Server2.CommunicatorProd01, Address = "communicator-prod01.zalmenix.example" });
            _servers.Add(Server2.CommunicatorTest01, new Host { Name = Server2.CommunicatorTest01, Address = "communicator-test01.zalmenix.example" });
            _servers.Add(Server2.Localhost, new Host { Name = Server2.Localhost, Address = "localhost" });
        }
        private static void CreateClients()
        {
            _clients.Add(typeof(IAsteriskRestClient), typeof(IxtaVia.Client.AsteriskService.AsteriskRestClient));
            _clients.Add(typeof(IAsteriskWebsocketClient), typeof(IxtaVia.Client.AsteriskService.AsteriskWebsocketClient));
            _clients.Add(typeof(ICommunicatorRestClient), typeof(IxtaVia.Client.CommunicatorService.CommunicatorRestClient));
            _clients.Add(typeof(ICommunicatorWebsocketClient), typeof(IxtaVia.Client.CommunicatorService.CommunicatorWebsocketClient));
            _clients.Add(typeof(IRestClient), typeof(IxtaVia.Client.RestClient));
        }

        // A null httpClient makes the ClientBase build its own on first use.
        public T CreateClient<T>(Servers connectedServer, string baseAddress = null, int timeoutMilliseconds = 5000, HttpClient httpClient = null) where T : class
            => Compose<T>(new ClientBase(httpClient) { Timeout = timeoutMilliseconds }, connectedServer, baseAddress);

        internal static T Compose<T>(ClientBase ClientSideClient, Servers connectedServer, string baseAddress) where T : class
        {
            Type type = typeof(T);
            // Every layer built below shares this one ClientBase, so credentials set later through
            // the RestClient's SetCredentials or SetToken land here.
            T logicClientSide;
            // Types are compared exactly, so asking for a concrete class or for IRestClient ends
            // in NotImplementedException.
            if (type == typeof(ICommunicatorRestClient))
            {
                RestClient restClient = new RestClient(ClientSideClient);
                IxtaVia.Client.CommunicatorService.CommunicatorRestClient commClient = new CommunicatorRestClient(restClient);
                // The server is set after the wrappers exist because its service part comes from
                // the wrapper's DefaultServiceAddress.
                ClientSideClient.ConnectedServer = IxtaVia.Client.ServerCreator<T>.CreateServer(connectedServer, commClient.DefaultServiceAddress, baseAddress);
                logicClientSide = commClient as T;
            }
            else if (type == typeof(IAsteriskRestClient))
            {
                RestClient restClient = new RestClient(ClientSideClient);
                AsteriskRestClient commClient = new AsteriskRestClient(restClient);
                ClientSideClient.ConnectedServer = IxtaVia.Client.ServerCreator<T>.CreateServer(connectedServer, commClient.DefaultServiceAddress, baseAddress);
                logicClientSide = commClient as T;
            }
            else if (type == typeof(IAsteriskWebsocketClient))
            {
                // Websocket clients get a base client typed to their own event type, and
                // ServerCreator picks a ws or wss scheme for them.
                IxtaVia.Client.Base.BaseWebsocketClient<AsteriskEvent> BaseClient = new BaseWebsocketClient<AsteriskEvent>(ClientSideClient);
                AsteriskWebsocketClient commClient = new AsteriskWebsocketClient(BaseClient);
                ClientSideClient.ConnectedServer = IxtaVia.Client.ServerCreator<T>.CreateServer(connectedServer, commClient.DefaultServiceAddress, baseAddress);
                logicClientSide = commClient as T;
            }
            else if (typeof(T) == typeof(ICommunicatorWebsocketClient))
            {
                IxtaVia.Client.Base.BaseWebsocketClient<CommunicatorEvent> BaseClient = new BaseWebsocketClient<CommunicatorEvent>(ClientSideClient);
                CommunicatorWebsocketClient commClient = new CommunicatorWebsocketClient(BaseClient);
                ClientSideClient.ConnectedServer = IxtaVia.Client.ServerCreator<T>.CreateServer(connectedServer, commClient.DefaultServiceAddress, baseAddress);
                logicClientSide = commClient as T;
            }
            else
            {
                throw new NotImplementedException();
            }

            return logicClientSide;
        }

        public static T CreateClient<T>(string baseAddress = null, int timeoutMilliseconds = 5000) where T : class
        {
            Type type = typeof(T);
            if (!_clients.ContainsKey(type))
                throw new System.NotSupportedException();

            // A RestClient takes absolute URLs; credentials stay unset, left to the caller.
            ClientBase clientBase = new ClientBase { Timeout = timeoutMilliseconds };
            return type == typeof(IRestClient) ? new RestClient(clientBase) as T : Compose<T>(clientBase, Servers.Custom, baseAddress);
        }
    }
}
