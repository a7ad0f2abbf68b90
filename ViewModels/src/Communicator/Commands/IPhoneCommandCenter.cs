/*
 * Declares phone operations addressed to a device by IP address, each reporting success as a bool;
 * attended transfer takes three calls: start with a number, then complete or cancel.
 */
namespace Communicator.Commands
{
	public interface IPhoneCommandCenter
	{
		bool MakeCall(string ipAddress, string number);
		bool HangUpCall(string ipAddress);
		bool AnswerCall(string ipAddress, bool headset);
		bool HoldCall(string ipAddress);
		bool RejectCall(string ipAdress);
		bool CheckConnection(string ipAdress);
		bool StartAttendedTransfer(string ipAddress, string number);
		bool CompleteAttendedTransfer(string ipAddress);
		bool CancelAttendedTransfer(string ipAddress);
		bool TransferCall(string ipAddress, string number);
	}
}
