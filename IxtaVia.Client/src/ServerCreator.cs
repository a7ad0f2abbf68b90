/*
 * Turns a Servers value into a Server for client type T, choosing scheme and host. The table is
 * static per closed generic type, so each T evaluates IsSocketClient once. Websocket interfaces
 * get ws or wss, where other clients get http or https. Entries are found by the enum member's
 * name.
 */
using System;
using System.Collections.Generic;

using IxtaVia.Client.Interfaces;

namespace IxtaVia.Client
{
    public class ServerCreator<T> where T : class
    {
        private static Dictionary<string, (string, string)> ServerInfos = new Dictionary<string, (string, string)>()
        {
            { "Production", (IsSocketClient(typeof(T)) ? "wss" : "https", "communicator-prod01.zalmenix.example") },
            { "Test", (IsSocketClient(typeof(T)) ? "wss" : "https", "communicator-test01.zalmenix.example") },
            { "Local", (IsSocketClient(typeof(T)) ? "ws" : "http", "localhost") },
            { "Custom", (IsSocketClient(typeof(T)) ? "ws" : "http", null) },
        };

        public static Server CreateServer2(Servers server, string serviceAddress, string baseAddress = null)
        {
            (string uriPrefix, string uriAddress) uriInfo;
            // For a member with no entry, TryGetValue leaves both parts null, giving a prefix of
            // just "://" and no host.
            ServerInfos.TryGetValue(Enum.GetName(typeof(Servers), server), out uriInfo);

            if (server == Servers.Custom)
            {
                if (!string.IsNullOrWhiteSpace(baseAddress))
                    return new Server(uriInfo.uriPrefix + (baseAddress.ToLower().Contains("localhost") ? "" : "s") + "://", baseAddress, serviceAddress);

                throw new ArgumentException("Base adress cannot be null or empty for custom servers");
            }

            return new Server(uriInfo.uriPrefix + "://", uriInfo.uriAddress, serviceAddress);
        }

        public static Server CreateServer(Servers server, string serviceAddress, string baseAddress = null)
        {
            (string uriPrefix, string uriAddress) uriInfo;
            ServerInfos.TryGetValue(Enum.GetName(typeof(Servers), server), out uriInfo);

            if (server == Servers.Custom)
            {
                if (!string.IsNullOrWhiteSpace(baseAddress))
                    return new Server(uriInfo.uriPrefix + (baseAddress.ToLower().Contains("localhost") ? "" : "s") + "://", baseAddress, serviceAddress);

                throw new ArgumentException("Base adress cannot be null or empty for custom servers");
            }

            // Every other server ignores baseAddress.
            return new Server(uriInfo.uriPrefix + "://", uriInfo.uriAddress, serviceAddress);
        }



        private static bool IsSocketClient(Type type)
        {
            return type == typeof(IAsteriskWebsocketClient) || type == typeof(ICommunicatorWebsocketClient);
        }

    }
}
