/*
 * Names three connection kinds: Asterisk service, communicator service and Asterisk callback.
 */
namespace ViewModels.Handlers
{
	public enum ConnectionStates
	{
		AsteriskServiceConnection,
		CommunicatorServiceConnection,
		AsteriskCallBackConnection
	}
}
