/*
 * Three-state status of a service connection, including the in-progress connecting state.
 */
namespace ViewModels.Messages
{
	public enum ConnectionStatus
	{
		Connecting,
		Connected,
		Disconnected
	}
}
