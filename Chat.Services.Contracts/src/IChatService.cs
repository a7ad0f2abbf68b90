/*
 * Request-reply operations a chat client calls on the server. Chats, users and attachments are
 * identified by int, and messages by Guid. Message bodies and attachment contents travel as raw
 * bytes whose encoding this contract does not define. Changes made here are announced to other
 * clients through the separate callback contract.
 */
using Chat.Services.Contracts.Callback;
using Chat.Services.DTO;
using BackendService.WCF.DataService.Contracts;
using BackendService.WCF.DataService.Contracts.Callback;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using ChatMemberType = Chat.Services.DTO.ChatMember;
using ChatType = Chat.Services.DTO.Chat;
using MessageType = Chat.Services.DTO.Message;

namespace Chat.Services.Contracts
{
	[ServiceContract]
	public interface IChatService
	{
		[OperationContract]
		ChatType CreateChat(List<int> userIDs);
		[OperationContract]
		void UpdateChatMembers(int chatID, List<int> removedUserIDs, List<int> addedUserIDs);
		/// <summary>
		/// Marked obsolete, so callers get a compiler warning, but it is still exposed as an
		/// operation.
		/// </summary>
		[Obsolete]
		[OperationContract]
		ChatType GetChat(int userID);
		[OperationContract]
		void SetChatName(int chatID, string newName);
		[OperationContract]
		List<ChatType> GetChatHistory(DateTime from);
		/// <summary>
		/// Returns messages of one chat starting at a point in time, with max as an upper bound on
		/// the count.
		/// </summary>
		[OperationContract]
		List<MessageType> GetMessages(int chatID, DateTime from, int max);
		[OperationContract]
		void SendMessage(int chatID, byte[] message);
		[OperationContract]
		void StartTyping(int chatID, int userID);

		[OperationContract]
		byte[] GetEmployeeImage(int userID);

		[OperationContract]
		void StopTyping(int chatID, int userID);
		[OperationContract]
		void EditMessage(Guid messageID, byte[] newMessage);
		[OperationContract]
		void DeleteMessage(Guid messageID);
		[OperationContract]
		void SendAttachment(int chatID, string filename, byte[] data);
		[OperationContract]
		byte[] DownloadAttachment(int attachmentID);
		[OperationContract]
		void InviteToChat(int chatID, int userID);
		[OperationContract]
		void KickFromChat(int chatID, int userID);
		[OperationContract]
		void MessageRead(List<Guid> messageIDs);
		/// <summary>
		/// Shares its name and signature with the callback operation. Here the client requests the
		/// change; the callback carries the notification.
		/// </summary>
		[OperationContract]
		void SetMemberState(int userID, ChatMemberType.StateEnum state);
	}
}
