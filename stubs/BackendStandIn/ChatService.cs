// Stand-in for the back end's chat service: chats, messages and attachments live in memory; the
// caller is the employee of the call's token, and changes reach the members' subscribed callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using Chat.Services.Contracts;
using Chat.Services.Contracts.Callback;
using Chat.Services.DTO;
using Chat.Services.DTO.Messages;
using Chat.Services.DTO.Messages.MessageArgs;
using ChatType = Chat.Services.DTO.Chat;

namespace BackendStandIn
{
    public partial class BackendServices : IDuplexChatService
    {
        private readonly Dictionary<int, byte[]> attachments = new Dictionary<int, byte[]>();
        private readonly Dictionary<int, ChatMember.StateEnum> states = new Dictionary<int, ChatMember.StateEnum>();

        public void Subscribe(int userID)
        {
            if (Me.ID != userID)
                throw new FaultException($"The caller is not user {userID}.", new FaultCode("Unauthorized", TokenNamespace));
            AddSubscriber(userID);
        }

        public void Unsubscribe(int userID)
        {
            RemoveSubscriber(userID);
        }

        private ChatMember NewMember(int userID)
        {
            lock (Store.Gate)
            {
                var employee = Store.Employees.FirstOrDefault(e => e.ID == userID);
                return new ChatMember
                {
                    UserID = userID, Name = employee?.Name, CompanyName = Store.Companies.FirstOrDefault(c => c.ID == employee?.CompanyID)?.Name,
                    State = states.TryGetValue(userID, out var state) ? state : ChatMember.StateEnum.Available
                };
            }
        }

        /// <summary>A chat the caller belongs to; any other is refused.</summary>
        private ChatType MyChat(int chatID)
        {
            int me = Me.ID;
            lock (Store.Gate)
                return Store.Chats.FirstOrDefault(c => c.ID == chatID && c.Members.Any(m => m.UserID == me))
                    ?? throw new FaultException($"No chat {chatID} of user {me}.");
        }

        private void ToMembers(ChatType chat, Action<IChatCallback> call, int? except = null)
        {
            List<int> members;
            lock (Store.Gate)
                members = chat.Members.Select(m => m.UserID).Where(id => id != except).ToList();
            members.ForEach(id => Publish(id, call));
        }

        /// <summary>The chat of exactly the caller and userIDs: the one there is, or a new one its members are told of.</summary>
        public ChatType CreateChat(List<int> userIDs)
        {
            var ids = new HashSet<int>(userIDs ?? new List<int>()) { Me.ID };
            ChatType chat;
            lock (Store.Gate)
            {
                chat = Store.Chats.FirstOrDefault(c => ids.SetEquals(c.Members.Select(m => m.UserID)));
                if (chat != null)
                    return chat;
                chat = new ChatType { ID = Store.NewId(), Created = DateTime.UtcNow, LastActivity = DateTime.UtcNow, Members = ids.Select(NewMember).ToList() };
                Store.Chats.Add(chat);
            }
            ToMembers(chat, c => c.NewChat(chat));
            return chat;
        }

        public void UpdateChatMembers(int chatID, List<int> removedUserIDs, List<int> addedUserIDs)
        {
            (removedUserIDs ?? new List<int>()).ForEach(id => KickFromChat(chatID, id));
            (addedUserIDs ?? new List<int>()).ForEach(id => InviteToChat(chatID, id));
        }

        public ChatType GetChat(int userID)
        {
            return CreateChat(new List<int> { userID });
        }

        public void SetChatName(int chatID, string newName)
        {
            ChatType chat = MyChat(chatID);
            lock (Store.Gate)
                chat.Name = newName;
            ToMembers(chat, c => c.ChatUpdated(chat));
        }

        public List<ChatType> GetChatHistory(DateTime from)
        {
            int me = Me.ID;
            lock (Store.Gate)
                return Store.Chats.Where(c => c.LastActivity >= from && c.Members.Any(m => m.UserID == me)).OrderByDescending(c => c.LastActivity).ToList();
        }

        /// <summary>The chat's latest max messages sent since from, oldest first.</summary>
        public List<Message> GetMessages(int chatID, DateTime from, int max)
        {
            MyChat(chatID);
            lock (Store.Gate)
                return Store.ChatMessages.Where(m => m.ChatID == chatID && m.Sent >= from).OrderByDescending(m => m.Sent).Take(max).Reverse().ToList();
        }

        private Message Post(ChatType chat, MessageType type, byte[] text, int? refID = null, int? sender = null)
        {
            var message = new Message { MessageID = Guid.NewGuid(), ChatID = chat.ID, SenderID = sender ?? Me.ID, Sent = DateTime.UtcNow, Type = type, Text = text, RefID = refID };
            lock (Store.Gate)
            {
                Store.ChatMessages.Add(message);
                chat.LastActivity = message.Sent;
            }
            ToMembers(chat, c => c.NewMessage(message));
            return message;
        }

        public void SendMessage(int chatID, byte[] message)
        {
            Post(MyChat(chatID), MessageType.Text, message);
        }

        public void SendAttachment(int chatID, string filename, byte[] data)
        {
            ChatType chat = MyChat(chatID);
            int id = Store.NewId();
            lock (attachments)
                attachments[id] = data;
            Post(chat, MessageType.Attachment, MessageCoder.Encode(new AttachmentArgs { AttachmentID = id, Filename = filename, Size = data?.Length ?? 0 }), id);
        }

        public byte[] DownloadAttachment(int attachmentID)
        {
            int me = Me.ID;
            lock (Store.Gate)
                if (!Store.ChatMessages.Any(m => m.RefID == attachmentID && m.Type == MessageType.Attachment && Store.Chats.Any(c => c.ID == m.ChatID && c.Members.Any(x => x.UserID == me))))
                    return null;
            lock (attachments)
                return attachments.TryGetValue(attachmentID, out var data) ? data : null;
        }

        public void StartTyping(int chatID, int userID) => Typing(chatID, userID, true);
        public void StopTyping(int chatID, int userID) => Typing(chatID, userID, false);

        private void Typing(int chatID, int userID, bool typing)
        {
            ChatType chat = MyChat(chatID);
            ChatMember member;
            lock (Store.Gate)
            {
                member = chat.Members.FirstOrDefault(m => m.UserID == userID);
                if (member == null)
                    return;
                member.Typing = typing;
            }
            ToMembers(chat, c => c.UserTypingChat(chatID, member), userID);
        }

        public byte[] GetEmployeeImage(int userID)
        {
            lock (Store.Gate)
                return Store.EmployeeImages.TryGetValue(userID, out var image) ? image : null;
        }

        /// <summary>Changes a message of the caller's and tells the chat's members.</summary>
        private void Change(Guid messageID, Action<Message> change)
        {
            int me = Me.ID;
            Message message;
            lock (Store.Gate)
            {
                message = Store.ChatMessages.FirstOrDefault(m => m.MessageID == messageID && m.SenderID == me)
                    ?? throw new FaultException($"No message {messageID} of user {me}.");
                change(message);
            }
            ToMembers(MyChat(message.ChatID), c => c.MessageUpdate(message));
        }

        public void EditMessage(Guid messageID, byte[] newMessage) => Change(messageID, m => { m.Text = newMessage; m.Edited = true; });
        public void DeleteMessage(Guid messageID) => Change(messageID, m => m.Deleted = DateTime.UtcNow);

        public void InviteToChat(int chatID, int userID)
        {
            ChatType chat = MyChat(chatID);
            ChatMember member = NewMember(userID);
            lock (Store.Gate)
            {
                if (chat.Members.Any(m => m.UserID == userID) || !Store.Employees.Any(e => e.ID == userID))
                    return;
                chat.Members.Add(member);
            }
            ToMembers(chat, c => c.UserAddedToChat(chatID, member), userID);
            Publish<IChatCallback>(userID, c => c.NewChat(chat));
            Post(chat, MessageType.UserJoined, Encoding.UTF8.GetBytes(member.Name ?? ""), userID);
        }

        public void KickFromChat(int chatID, int userID)
        {
            ChatType chat = MyChat(chatID);
            lock (Store.Gate)
                if (chat.Members.RemoveAll(m => m.UserID == userID) == 0)
                    return;
            ToMembers(chat, c => c.UserRemovedFromChat(chatID, userID));
            Publish<IChatCallback>(userID, c => c.UserRemovedFromChat(chatID, userID));
            Post(chat, MessageType.UserLeft, Encoding.UTF8.GetBytes(NewMember(userID).Name ?? ""), userID);
        }

        /// <summary>Marks others' messages to the caller read and tells their senders.</summary>
        public void MessageRead(List<Guid> messageIDs)
        {
            int me = Me.ID;
            List<Message> read;
            lock (Store.Gate)
            {
                read = Store.ChatMessages.Where(m => messageIDs.Contains(m.MessageID) && m.SenderID != me && !m.Read).ToList();
                read.ForEach(m => m.Read = true);
            }
            read.ForEach(m => Publish<IChatCallback>(m.SenderID, c => c.MessageUpdate(m)));
        }

        /// <summary>Stores the user's chat state and tells everyone subscribed who shares a chat with the user.</summary>
        public void SetMemberState(int userID, ChatMember.StateEnum state)
        {
            List<int> others;
            lock (Store.Gate)
            {
                states[userID] = state;
                Store.Chats.SelectMany(c => c.Members).Where(m => m.UserID == userID).ToList().ForEach(m => m.State = state);
                others = Store.Chats.Where(c => c.Members.Any(m => m.UserID == userID)).SelectMany(c => c.Members.Select(m => m.UserID)).Distinct().ToList();
            }
            others.ForEach(id => Publish<IChatCallback>(id, c => c.SetMemberState(userID, state)));
        }
    }
}
