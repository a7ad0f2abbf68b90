/*
 * Declares the notifications the chat service pushes to a subscribed client. Every operation is
 * one-way, so the service does not wait for the client to process it. Client exceptions never
 * reach the sender.
 */
using Chat.Services.DTO;
using BackendService.WCF.DataService.Contracts.Callback;
using System.ServiceModel;
using ChatMemberType = Chat.Services.DTO.ChatMember;
using ChatType = Chat.Services.DTO.Chat;
using MessageType = Chat.Services.DTO.Message;

namespace Chat.Services.Contracts.Callback
{
	/// <summary>
	/// Extends ICallback, so any client callback object for this contract must also meet that base
	/// contract.
	/// </summary>
	public interface IChatCallback : ICallback
	{
		[OperationContract(IsOneWay = true)]
		void NewMessage(MessageType message);
		[OperationContract(IsOneWay = true)]
		void MessageUpdate(MessageType message);
		[OperationContract(IsOneWay = true)]
		void NewChat(ChatType chat);
		[OperationContract(IsOneWay = true)]
		void ChatUpdated(ChatType chat);
		[OperationContract(IsOneWay = true)]
		void UserAddedToChat(int chatID, ChatMemberType member);
		[OperationContract(IsOneWay = true)]
		void UserRemovedFromChat(int chatID, int userID);
		[OperationContract(IsOneWay = true)]
		void UserTypingChat(int chatID, ChatMemberType member);
		/// <summary>
		/// Keyed by user only, not by chat, so a state change applies to the user across all chats.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void SetMemberState(int userID, ChatMemberType.StateEnum state);
	}
}
