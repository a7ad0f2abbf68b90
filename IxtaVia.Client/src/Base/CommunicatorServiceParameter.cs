/*
 * Socket message parameter carrying a single company number.
 */
using BackendService.Contracts.Websocket;

namespace IxtaVia.Client.Base
{
    public class CommunicatorServiceParameter : ISocketParameter
    {
        public int Company { get; set; }
    }
}
