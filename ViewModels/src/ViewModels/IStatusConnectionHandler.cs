/*
 * Handler taking connect and disconnect notices, each with a server string, for the communicator
 * service, Asterisk service and Asterisk phone callback, plus a data-loaded signal.
 */
namespace ViewModels
{
	public interface IStatusConnectionHandler : IHandler
	{
		void OnCommunicatorServiceDisconnected(string server);
		void OnCommunicatorServiceConnected(string server);
		void OnAsteriskServiceConnected(string server);
		void OnAsteriskServiceDisconnected(string server);
		void OnAsteriskPhoneCallBackConnected(string server);
		void OnAsteriskPhoneCallBackDisconnected(string server);
		void DataHasBeenLoaded();
	}
}
