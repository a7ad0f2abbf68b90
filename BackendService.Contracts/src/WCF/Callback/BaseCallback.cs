using System;

namespace BackendService.WCF.DataService.Contracts.Callback
{
    /// <summary>
    /// Keeps the time the service was last heard from: a heartbeat or any other callback resets it.
    /// </summary>
    public class BaseCallback : ICallback
    {
        public DateTime LastHeartbeat { get; private set; } = DateTime.UtcNow;

        public event Action HeartbeatReceived;

        public void Heartbeat()
        {
            ResetHeartbeat();
        }

        public void ResetHeartbeat()
        {
            LastHeartbeat = DateTime.UtcNow;
            HeartbeatReceived?.Invoke();
        }

        public bool IsAlive(TimeSpan timeout)
        {
            return DateTime.UtcNow - LastHeartbeat <= timeout;
        }
    }
}
