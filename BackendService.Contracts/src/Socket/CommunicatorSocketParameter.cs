/*
 * A socket parameter holding a single list of integers, Companies.
 */
using BackendService.Contracts.Websocket;
using System.Collections.Generic;

namespace BackendService.Contracts.Socket
{
    public class CommunicatorSocketParameter : ISocketParameter
    {
        public List<int> Companies { get; set; }
    }
}
