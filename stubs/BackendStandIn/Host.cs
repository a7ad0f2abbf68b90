// Stand-in for the back end's WCF servers (which command a phone exchange): hosts the
// communicator data, Asterisk and chat services over net.tcp on 127.0.0.1, at the paths the
// client builds on one port (CommunicatorDataService, api/v1/AsteriskService, api/v1/ChatService).
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;
using AsteriskService.Services.Contracts;
using Chat.Services.Contracts;
using Communicator.Services.Contracts;

namespace BackendStandIn
{
    public sealed class Host : IDisposable
    {
        private readonly ServiceHost host;

        private Host(int port, Store store)
        {
            Port = port;
            Store = store;
            Services = new BackendServices(store, this);
            host = new ServiceHost(Services);
            var binding = new NetTcpBinding(SecurityMode.None)
            {
                MaxReceivedMessageSize = int.MaxValue,
                MaxBufferSize = int.MaxValue,
                ReaderQuotas = XmlDictionaryReaderQuotas.Max,
                ReceiveTimeout = TimeSpan.FromHours(1),
                CloseTimeout = TimeSpan.FromSeconds(2),
                SendTimeout = TimeSpan.FromSeconds(7)
            };
            host.AddServiceEndpoint(typeof(ICommunicatorDataService), binding, CommunicatorAddress);
            host.AddServiceEndpoint(typeof(IAsteriskService), binding, AsteriskAddress);
            host.AddServiceEndpoint(typeof(IDuplexChatService), binding, ChatAddress);
            host.Description.Behaviors.Add(new FaultPassing());
            host.Open();
        }

        /// <summary>Starts the three services on 127.0.0.1:port with the data of dataFile (default: backend-data.json beside the program).</summary>
        /// <param name="identityUrl">The identity server, asked about tokens the data file does not know (loopback only).</param>
        public static Host Start(int port, string dataFile = null, string identityUrl = null)
        {
            if (identityUrl != null && !new Uri(identityUrl).IsLoopback)
                throw new ArgumentException("The identity server must be on this machine.", nameof(identityUrl));
            Store store = Store.Load(dataFile);
            store.IdentityUrl = identityUrl;
            return new Host(port, store);
        }

        public int Port { get; }
        public Store Store { get; }
        public BackendServices Services { get; }
        public string BaseAddress => $"net.tcp://127.0.0.1:{Port}";
        public string CommunicatorAddress => BaseAddress + "/CommunicatorDataService";
        public string AsteriskAddress => BaseAddress + "/api/v1/AsteriskService";
        public string ChatAddress => BaseAddress + "/api/v1/ChatService";

        /// <summary>Sends a FaultException with its own code (e.g. Unauthorized), which Mono does not do by itself.</summary>
        public class FaultPassing : IServiceBehavior, IErrorHandler
        {
            public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase serviceHost)
            {
                foreach (ChannelDispatcher dispatcher in serviceHost.ChannelDispatchers)
                    dispatcher.ErrorHandlers.Add(this);
            }

            public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
            {
                if (!(error is FaultException f))
                    return;
                fault = Message.CreateMessage(version, f.CreateMessageFault(), OperationContext.Current.IncomingMessageHeaders.Action);
                fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
            }

            public bool HandleError(Exception error) => true;
            public void AddBindingParameters(ServiceDescription d, ServiceHostBase h, Collection<ServiceEndpoint> e, BindingParameterCollection p) { }
            public void Validate(ServiceDescription description, ServiceHostBase serviceHost) { }
        }

        public void Dispose()
        {
            try
            {
                host.Close(TimeSpan.FromSeconds(2));
            }
            catch (Exception)
            {
                host.Abort();
            }
            Services.Dispose();
        }
    }
}
