/*
 * Names three backend services: Asterisk, communicator data and chat.
 */
namespace ViewModels.Messages
{
	public enum ServiceType
	{
		Asterisk,
		CommunicatorData,
		Chat,
	}
}
