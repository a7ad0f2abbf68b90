using System;

namespace BackendService.WCF.DataService.Contracts
{
    public enum WCFState
    {
        Disconnected,
        Connecting,
        Connected,
        Faulted
    }

    /// <summary>
    /// A duplex connection to a back-end service: the channel (Instance), the callback object the
    /// service calls (CallbackInstance), and the state of the connection with its changes.
    /// </summary>
    public interface IWCFClient<TService, TCallback> : IDisposable
    {
        TService Instance { get; }

        TCallback CallbackInstance { get; }

        WCFState State { get; }

        string ConnectedAddress { get; }

        event Action ConnectedEventHandler;

        event Action DisconnectedEventHandler;

        event Action<Exception> FaultedEventHandler;
    }
}
