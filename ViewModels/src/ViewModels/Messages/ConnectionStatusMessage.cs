/*
 * Message pairing a ServiceType with a ConnectionStatus; the constructor sets both, and both
 * remain settable afterwards.
 */
namespace ViewModels.Messages
{
    public class ConnectionStatusMessage
    {
        public ConnectionStatusMessage(ServiceType serviceType, ConnectionStatus status)
        {
            ServiceType = serviceType;
            Status = status;
        }

        public ServiceType ServiceType { get; set; }
        public ConnectionStatus Status { get; set; }
    }
}
