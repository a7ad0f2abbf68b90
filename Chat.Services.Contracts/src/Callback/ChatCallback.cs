/*
 * Turns the chat service's one-way callbacks into ordinary .NET events on the client side. Each
 * callback method checks that the matching event has a subscriber, and for most of them that the
 * payload is not null. It then raises the event on a thread-pool task, so the incoming call
 * returns at once. Handlers therefore run on background threads, possibly at the same time as each
 * other. Two callbacks that arrive in order may have their handlers run in the other order.
 * Subscribers must marshal to a UI thread themselves.
 */
using Chat.Services.DTO;
using Chat.Services.Contracts.Callback;
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using ChatMemberType = Chat.Services.DTO.ChatMember;
using ChatType = Chat.Services.DTO.Chat;
using MessageType = Chat.Services.DTO.Message;

namespace Chat.Services.Contracts.Callback
{
	/// <summary>
	/// With no synchronization context, incoming callbacks are not posted to the thread that opened
	/// the channel, such as a UI thread.
	/// </summary>
	[CallbackBehavior(UseSynchronizationContext = false)]
	public class ChatCallback : BackendService.WCF.DataService.Contracts.Callback.BaseCallback, IChatCallback
	{
		public event Action<ChatType> ChatUpdatedEvent;
		public event Action<ChatType> NewChatEvent;
		public event Action<MessageType> MessageUpdateEvent;
		public event Action<MessageType> NewMessageEvent;
		public event Action<int, ChatMemberType> UserAddedToChatEvent;
		public event Action<int, int> UserRemovedFromChatEvent;
		public event Action<int, ChatMemberType> UserTypingChatEvent;
		public event Action<int, ChatMemberType.StateEnum> UserChangedStateEvent;

		public void ChatUpdated(ChatType chat)
		{
			// The outer null check avoids queuing a task when no one listens. The ?. inside the
			// task still guards against the last handler unsubscribing before the task runs.
			if (ChatUpdatedEvent != null && chat != null)
				Task.Run(() => ChatUpdatedEvent?.Invoke(chat));
		}

		public void MessageUpdate(MessageType message)
		{
			if (MessageUpdateEvent != null && message != null)
				Task.Run(() => MessageUpdateEvent?.Invoke(message));
		}

		public void NewChat(ChatType chat)
		{
			if (NewChatEvent != null && chat != null)
				Task.Run(() => NewChatEvent?.Invoke(chat));
		}

		public void NewMessage(MessageType message)
		{
			if (NewMessageEvent != null && message != null)
				Task.Run(() => NewMessageEvent?.Invoke(message));
		}

		/// <summary>
		/// A null member is dropped here. A chat ID alone carries nothing useful to handlers.
		/// </summary>
		public void UserAddedToChat(int chatID, ChatMemberType member)
		{
			if (UserAddedToChatEvent != null && member != null)
				Task.Run(() => UserAddedToChatEvent?.Invoke(chatID, member));
		}

		public void UserRemovedFromChat(int chatID, int userID)
		{
			if (UserRemovedFromChatEvent != null)
				Task.Run(() => UserRemovedFromChatEvent?.Invoke(chatID, userID));
		}

		/// <summary>
		/// Unlike UserAddedToChat, this does not check member for null, so handlers may receive
		/// null.
		/// </summary>
		public void UserTypingChat(int chatID, ChatMemberType member)
		{
			if (UserTypingChatEvent != null)
				Task.Run(() => UserTypingChatEvent?.Invoke(chatID, member));
		}

		/// <summary>
		/// Forwarded to UserChangedStateEvent, whose name differs from this method's.
		/// </summary>
		public void SetMemberState(int userID, ChatMemberType.StateEnum state)
		{
			if (UserChangedStateEvent != null)
				Task.Run(() => UserChangedStateEvent?.Invoke(userID, state));
		}
	}
}
