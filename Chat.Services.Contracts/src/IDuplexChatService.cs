/*
 * Combines the chat operations with Subscribe and Unsubscribe on a duplex channel. Clients must
 * implement IChatCallback to receive pushed updates.
 */
using Chat.Services.Contracts.Callback;
using BackendService.WCF.DataService.Contracts;
using BackendService.WCF.DataService.Contracts.Callback;
using System.ServiceModel;

namespace Chat.Services.Contracts
{
	[ServiceContract(CallbackContract = typeof(IChatCallback))]
	public interface IDuplexChatService : IWCFService, IChatService, ICallBackService
	{
		/// <summary>
		/// Subscribe ties the caller's callback channel to a user ID.
		/// </summary>
		[OperationContract]
		void Subscribe(int userID);
		[OperationContract]
		void Unsubscribe(int userID);
	}
}
