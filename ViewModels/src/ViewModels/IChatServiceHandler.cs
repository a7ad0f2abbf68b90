/*
 * Declares chat callback delegates and a chat handler contract built over a duplex WCF chat
 * client. CreateChatService takes a server list mapping strings to ints, and ConnectedAddress
 * exposes the address in use. Events report typing, new and edited messages, loaded employee
 * images and property refreshes. GetChatMessages and GetEmployeeImage return void, while the
 * events carry messages and employee IDs.
 */
using BackendService.WCF.DataService.Contracts;
using Chat.Services.Contracts;
using Chat.Services.Contracts.Callback;
using Chat.Services.DTO;
using Chat.Services.DTO.Messages;
using Chat.Services.DTO.Messages.MessageArgs;
using Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace ViewModels
{
	public delegate void ChatServiceChanged();
	public delegate void CloseAllChats();
	public delegate void RaiseProperties();
	public delegate void MemberTyping();
	public delegate void NewChatMessage(Models.ChatMessage message);
	public delegate void EditedMessage(Models.ChatMessage obj);
	public delegate void EmployeeImageLoaded(int employeeID);

	public interface IChatServiceHandler : IHandler, IDisposable
	{
		string ConnectedAddress { get;  }
		event MemberTyping MemberTypingEvent;
		event RaiseProperties RaisePropertiesEvent;
		event EditedMessage EditedMessageEvent;
		event EmployeeImageLoaded EmployeeImageLoadedEvent;
		event NewChatMessage NewChatMessageEvent;
		/// <summary>
		/// Settable, so the duplex client can be swapped from outside the handler.
		/// </summary>
		IWCFClient<IDuplexChatService, IChatCallback> ChatServiceClient { get; set; }
		void CreateChatService(Dictionary<string, int> serverList);
		void MessagesRead(List<Guid> messageIDs);
		/// <summary>
		/// chatID is nullable, so a chat can be requested by member IDs alone.
		/// </summary>
		Models.Chat GetChat(List<int> userIDs, int? chatID);
		void SendMessage(int chatID, string message);
		void SendAttachment(int chatID, string filename, byte[] data);
		void EditMesasge(Guid messageID, string newMessage);
		void IntiveToChat(int chatID, int userID);
		void KickFromChat(int chatID, int userID);
		void SetChatName(int chatID, string newName);
		void GetChatMessages(int chatID, DateTime from);
		void DeleteMessage(Guid messageID);
		/// <summary>
		/// The only asynchronous member, returning the attachment's raw bytes.
		/// </summary>
		Task<byte[]> DownloadAttachment(int attachmentID);
		void StartTyping(int chatID);
		void StopTyping(int chatID);
		void GetEmployeeImage(int userID);
	}
}
