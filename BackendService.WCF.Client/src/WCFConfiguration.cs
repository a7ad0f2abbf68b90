using System;
using System.Collections.Generic;
using System.Linq;

namespace BackendService.WCF.Client
{
    public class WCFConfiguration
    {
        /// <param name="maxReconnectAttempts">-1: keep trying without limit.</param>
        /// <param name="openTimeout">Seconds, as are the other timeouts and the interval.</param>
        /// <param name="interval">Seconds between reconnect attempts, and between heartbeats.</param>
        /// <param name="useHeartbeat">Ask the service for heartbeats; a silence of three intervals counts as a lost channel.</param>
        /// <param name="addresses">net.tcp addresses of the servers of one service.</param>
        /// <param name="priorities">Priority of each address, lowest first; none: the list order.</param>
        public WCFConfiguration(int maxReconnectAttempts, int openTimeout, int closeTimeout, int sendTimeout,
            int receiveTimeout, int interval, bool useHeartbeat, List<string> addresses,
            List<int> priorities = null)
        {
            MaxReconnectAttempts = maxReconnectAttempts;
            OpenTimeout = TimeSpan.FromSeconds(openTimeout);
            CloseTimeout = TimeSpan.FromSeconds(closeTimeout);
            SendTimeout = TimeSpan.FromSeconds(sendTimeout);
            ReceiveTimeout = TimeSpan.FromSeconds(receiveTimeout);
            Interval = TimeSpan.FromSeconds(interval);
            UseHeartbeat = useHeartbeat;
            Addresses = addresses ?? new List<string>();
            Priorities = priorities;
        }

        public int MaxReconnectAttempts { get; }
        public TimeSpan OpenTimeout { get; }
        public TimeSpan CloseTimeout { get; }
        public TimeSpan SendTimeout { get; }
        public TimeSpan ReceiveTimeout { get; }
        public TimeSpan Interval { get; }
        public bool UseHeartbeat { get; }
        public List<string> Addresses { get; }
        public List<int> Priorities { get; }

        /// <summary>
        /// The order in which servers are tried: by priority, lowest first, list order among equals
        /// (an address without a priority counts 0); blank and repeated addresses are skipped.
        /// </summary>
        public List<string> OrderedAddresses()
        {
            return Addresses
                .Select((address, i) => new { address, priority = Priorities != null && i < Priorities.Count ? Priorities[i] : 0 })
                .Where(a => !string.IsNullOrWhiteSpace(a.address))
                .OrderBy(a => a.priority)
                .Select(a => a.address)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
    }
}
