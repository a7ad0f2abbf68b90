/*
 * Hands out ready-made service clients through static methods. The first CreateClient builds a
 * client in layers. At the bottom is a ClientBase holding the timeout and an optional HttpClient,
 * wrapped in a RestClient or an event-typed websocket base client, with the service client on top.
 * The server is then set on that same ClientBase using the service client's DefaultServiceAddress.
 * The second CreateClient composes a mapped client as IxtaViaClient2's static CreateClient does.
 */
using System;
using System.Collections.Generic;
using IxtaVia.Client.AsteriskService;
using IxtaVia.Client.CommunicatorService;
using IxtaVia.Client.Interfaces;
using System.Runtime.CompilerServices;
using System.Net.Http;
using AsteriskService.Services.DTO.Events;
using Communicator.Services.DTO;
using IxtaVia.Client.Base;

namespace IxtaVia.Client
{
    public class IxtaViaClient
    {
        /// <summary>
        /// Maps each requested client interface to its concrete class for the reflection-based
        /// CreateClient.
        /// </summary>
        private static readonly Dictionary<Type, Type> _clients;
        /// <summary>
        /// Host records keyed by Server2 value.
        /// </summary>
        private static readonly Dictionary<Server2, Host> _servers;
        /// <summary>
        /// Runs once, before the first use of the class, so the Add calls cannot meet a duplicate
        /// key.
        /// </summary>
        static IxtaViaClient()
        {
            _clients = new Dictionary<Type, Type>();
            _servers = new Dictionary<Server2, Host>();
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

        public static T CreateClient<T>(Servers connectedServer, string baseAddress = null, int timeoutMilliseconds = 5000, HttpClient httpClient = null) where T : class
        {
            Type type = typeof(T);
            // Every layer created below shares this instance, so its timeout, server and later
            // credentials govern all requests; its HttpClient is built only when first read.
            ClientBase ClientSideClient = new ClientBase(httpClient) { Timeout = timeoutMilliseconds };
            T logicClientSide;
            // Matching is by exact interface type; anything else, including IRestClient, throws
            // NotImplementedException.
            if (type == typeof(ICommunicatorRestClient))
            {
                RestClient restClient = new RestClient(ClientSideClient);
                IxtaVia.Client.CommunicatorService.CommunicatorRestClient commClient = new CommunicatorRestClient(restClient);
                // The server's service part comes from the service client's DefaultServiceAddress,
                // so it can only be set once that client exists; the base address is used later,
                // when the HttpClient is first built.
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
                // The websocket base client is typed to the event type of its service, and
                // ServerCreator gives the websocket interfaces a ws or wss scheme.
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
            // A type absent from the map gives NotSupportedException rather than null.
            if (!_clients.ContainsKey(type))
                throw new System.NotSupportedException();

            return IxtaViaClient2.CreateClient<T>(baseAddress, timeoutMilliseconds);
        }

    }
}
