using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using CallCommunicator.Contracts;
using CommonInterface;

namespace CommonInterface
{
    /// <summary>What another program calls over IPC to dial a number in the running Communicator.</summary>
    public interface ICommunicator
    {
        void onDial(string number);
    }
}

namespace CallCommunicator.Contracts
{
    /// <summary>Where the running Communicator answers ICommunicator: ipc://{PortName}/{ObjectUri}.</summary>
    public static class CallCommunicatorAddress
    {
        public const string PortName = "Communicator";
        public const string ObjectUri = "callCommunicator";

        public static string Url(string portName = PortName) => $"ipc://{portName}/{ObjectUri}";
    }
}

namespace CommunicatorManager
{
    /// <summary>Opens the IPC channel on which other programs reach callCommunicatorImpl.</summary>
    public static class CommunicatorIpcHost
    {
        public static IpcChannel Start(string portName = CallCommunicatorAddress.PortName)
        {
            var channel = new IpcChannel(portName);
            ChannelServices.RegisterChannel(channel, false);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(Communicator.callCommunicatorImpl), CallCommunicatorAddress.ObjectUri, WellKnownObjectMode.SingleCall);
            return channel;
        }

        public static void Stop(IpcChannel channel)
        {
            if (channel != null)
                ChannelServices.UnregisterChannel(channel);
        }
    }
}

namespace CallCommunicator
{
    /// <summary>The side of another program: dials a number in the running Communicator.</summary>
    public static class CallCommunicatorClient
    {
        public static void Dial(string number, string portName = CallCommunicatorAddress.PortName)
        {
            var communicator = (ICommunicator)Activator.GetObject(typeof(ICommunicator), CallCommunicatorAddress.Url(portName));
            communicator.onDial(number);
        }
    }
}
