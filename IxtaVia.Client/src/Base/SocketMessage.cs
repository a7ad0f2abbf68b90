/*
 * Socket request that pairs a function name with its ISocketParameter payload.
 */
using BackendService.Contracts.Websocket;

namespace IxtaVia.Client.Base
{
    public class SocketMessage
    {
        public string Function { get; set; }

        public ISocketParameter Parameters { get; set; }
    }
}
