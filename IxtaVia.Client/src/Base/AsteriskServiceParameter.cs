/*
 * Socket parameters listing company numbers and simple event type names to subscribe to.
 */
using BackendService.Contracts.Websocket;
using System.Collections.Generic;

namespace IxtaVia.Client.Base
{
    public class AsteriskServiceParameter : ISocketParameter
    {
        public List<int> Companies { get; set; }

        public List<string> Events { get; set; }
    }
}
