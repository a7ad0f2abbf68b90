/*
 * Keeps a local, lock-guarded list of chat models in step with a duplex chat service.
 * CreateChatService must run first: it wires a callback object's events to the private On handlers
 * and builds the client. Start then subscribes, publishes the member state and loads recent chats.
 * Outgoing actions mostly forward straight to the service proxy. Incoming callbacks find the chat
 * by ID, update its DTO or messages, and raise parameterless events so views re-read Chats.
 * Dispose unsubscribes only if Start got that far, then disposes the client.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BackendService.WCF.Client;
using BackendService.WCF.DataService.Contracts;
using Chat.Services.Contracts;
using Chat.Services.Contracts.Callback;
using Chat.Services.DTO;
using Chat.Services.DTO.Messages;
using Helpers;
using Models;
using ViewModels.Globals;

namespace ViewModels.Handlers
{
    /// <summary>
    /// The chat client: a duplex WCF connection to the chat service for the logged-in employee (the
    /// chat user ID is the employee ID). It keeps the chats and their messages as the service and its
    /// callbacks report them and raises the events the chat views follow.
    /// </summary>
    public class ChatServiceHandler : IChatServiceHandler
    {
        /// <summary>
        /// Start asks GetChatHistory from this many days before now (UTC); MaxMessages is the upper
        /// bound passed to GetMessages on each GetChatMessages call.
        /// </summary>
        private const int HistoryDays = 30;
        private const int MaxMessages = 100;
        private readonly WCFUser _user;
        private readonly IWCFServiceFactory _wcfFactory;
        private readonly IGlobalProperty _globalProperty;
        /// <summary>
        /// Guarded by locking on itself: every read and write in this class goes through
        /// lock(_chats), directly or via FindChat, OnChat, OnUserRemoved and the Chats snapshot.
        /// </summary>
        private readonly List<Models.Chat> _chats = new List<Models.Chat>();
        /// <summary>
        /// Set only after Subscribe returns, so Dispose calls Unsubscribe only for a subscription
        /// that was made.
        /// </summary>
        private bool _subscribed;

        public ChatServiceHandler(WCFUser user, IWCFServiceFactory wcfFactory, IGlobalProperty globalProperty, IDataContext dataContext)
        {
            _user = user;
            _wcfFactory = wcfFactory;
            _globalProperty = globalProperty;
        }

        public event MemberTyping MemberTypingEvent;
        public event RaiseProperties RaisePropertiesEvent;
        public event EditedMessage EditedMessageEvent;
        public event EmployeeImageLoaded EmployeeImageLoadedEvent;
        public event NewChatMessage NewChatMessageEvent;

        /// <summary>
        /// Null until CreateChatService runs, and Service dereferences it, so calls that use
        /// Service need CreateChatService first.
        /// </summary>
        public IWCFClient<IDuplexChatService, IChatCallback> ChatServiceClient { get; set; }

        public string ConnectedAddress => ChatServiceClient?.ConnectedAddress ?? "";

        /// <summary>The chats the employee takes part in.</summary>
        public List<Models.Chat> Chats { get { lock (_chats) return _chats.ToList(); } }

        /// <summary>The pictures of the employees loaded by GetEmployeeImage, by employee ID.</summary>
        public ConcurrentDictionary<int, byte[]> EmployeeImages { get; } = new ConcurrentDictionary<int, byte[]>();

        private IDuplexChatService Service => ChatServiceClient.Instance;
        private int UserID => _globalProperty.Employee.ID;

        /// <summary>Connects to the chat servers of the list (address -> priority, lowest first).</summary>
        public void CreateChatService(Dictionary<string, int> serverList)
        {
            // The callback only relays service pushes as events; NewChat and ChatUpdated both go
            // through OnChat, which adds or replaces the DTO, so the two cases need no separate
            // handling.
            var callback = new ChatCallback();
            callback.NewMessageEvent += OnNewMessage;
            callback.MessageUpdateEvent += OnMessageUpdate;
            callback.NewChatEvent += c => OnChat(c);
            callback.ChatUpdatedEvent += c => OnChat(c);
            callback.UserAddedToChatEvent += OnUserAdded;
            callback.UserRemovedFromChatEvent += OnUserRemoved;
            callback.UserTypingChatEvent += OnUserTyping;
            callback.UserChangedStateEvent += OnUserChangedState;

            // Addresses and priorities go in as two lists taken from the same dictionary, whose
            // Keys and Values enumerate in matching order, so the i-th priority belongs to the
            // i-th address.
            var configuration = new WCFConfiguration(-1, 40, 30, 30, 600, 30, false, serverList.Keys.ToList(), serverList.Values.ToList());
            ChatServiceClient = _wcfFactory.CreateWCFService<IDuplexChatService, IChatCallback>(_user, callback, configuration);
        }

        /// <summary>Subscribes to the employee's chat events and reads the chats of the last days.</summary>
        public void Start()
        {
            // Without a client there is nothing to subscribe to, so Start does nothing.
            if (ChatServiceClient == null) return;
            // Any exception is logged and leaves the chats added before it; if Subscribe itself
            // fails, _subscribed stays false.
            try
            {
                Service.Subscribe(UserID);
                _subscribed = true;
                Service.SetMemberState(UserID, _globalProperty.ChatStatus);
                // A null history counts as empty; chats already known only get their DTO replaced
                // by OnChat.
                foreach (var chat in Service.GetChatHistory(DateTime.UtcNow.AddDays(-HistoryDays)) ?? new List<Chat.Services.DTO.Chat>())
                    OnChat(chat);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "ChatServiceHandler.Start()");
            }
        }

        public void MessagesRead(List<Guid> messageIDs)
        {
            Service.MessageRead(messageIDs);
            // Chats is a snapshot list, so marking runs without holding the lock; each message
            // whose ID is in messageIDs is flagged, then every chat is asked to recompute its
            // unread state.
            foreach (var message in Chats.SelectMany(c => c.Messages).Where(m => messageIDs.Contains(m.MessageID)).ToList())
                message.HasBeenRead = true;
            Chats.ForEach(c => c.RaiseUnreadMessegs());
            RaisePropertiesEvent?.Invoke();
        }

        /// <summary>The chat of the given ID, else the known chat of exactly these users (and me), else a new one.</summary>
        public Models.Chat GetChat(List<int> userIDs, int? chatID)
        {
            // An existing chat with the given ID wins over any member match.
            if (chatID.HasValue && FindChat(chatID.Value) is Models.Chat byID) return byID;
            // Example: userIDs [5, 7] for current user 3 gives the set {3, 5, 7}, which matches a
            // chat with members 7, 3, 5 but not one with only 3 and 5; duplicates and order in
            // userIDs do not matter.
            var members = new HashSet<int>(userIDs) { UserID };
            var known = Chats.FirstOrDefault(c => c.DTO.Members != null && members.SetEquals(c.DTO.Members.Select(m => m.UserID)));
            // Only when no chat matches does the service create one, which OnChat registers; a
            // null result from CreateChat gives null.
            return known ?? OnChat(Service.CreateChat(members.ToList()));
        }

        /// <summary>
        /// Text is encoded with MessageCoder here and in EditMesasge; attachments are sent as
        /// given.
        /// </summary>
        public void SendMessage(int chatID, string message) => Service.SendMessage(chatID, MessageCoder.EncodeText(message));

        public void SendAttachment(int chatID, string filename, byte[] data) => Service.SendAttachment(chatID, filename, data);

        public void EditMesasge(Guid messageID, string newMessage) => Service.EditMessage(messageID, MessageCoder.EncodeText(newMessage));

        public void IntiveToChat(int chatID, int userID) => Service.InviteToChat(chatID, userID);

        public void KickFromChat(int chatID, int userID) => Service.KickFromChat(chatID, userID);

        public void SetChatName(int chatID, string newName) => Service.SetChatName(chatID, newName);

        /// <summary>Reads the chat's messages sent since the given time and shows them as new messages.</summary>
        public void GetChatMessages(int chatID, DateTime from)
        {
            // Fetched messages take the same path as pushed ones, so NewChatMessageEvent fires for
            // each of them.
            foreach (var message in Service.GetMessages(chatID, from, MaxMessages) ?? new List<Message>())
                OnNewMessage(message);
        }

        public void DeleteMessage(Guid messageID) => Service.DeleteMessage(messageID);

        /// <summary>
        /// The blocking service call runs on the thread pool so the caller can await it.
        /// </summary>
        public Task<byte[]> DownloadAttachment(int attachmentID) => Task.Run(() => Service.DownloadAttachment(attachmentID));

        public void StartTyping(int chatID) => Service.StartTyping(chatID, UserID);

        public void StopTyping(int chatID) => Service.StopTyping(chatID, UserID);

        public void GetEmployeeImage(int userID)
        {
            // Fire-and-forget: the image is cached by user ID and the event raised on the pool
            // thread; a null image changes nothing, and a fault is only logged.
            Task.Run(() =>
            {
                var image = Service.GetEmployeeImage(userID);
                if (image == null) return;
                EmployeeImages[userID] = image;
                EmployeeImageLoadedEvent?.Invoke(userID);
            }).ContinueWith(t => Logger.LogError(t.Exception, $"GetEmployeeImage({userID})"), TaskContinuationOptions.OnlyOnFaulted);
        }

        private Models.Chat FindChat(int chatID)
        {
            lock (_chats) return _chats.FirstOrDefault(c => c.ID == chatID);
        }

        /// <summary>Takes a new or changed chat: the known model gets the new record, else a model is added.</summary>
        private Models.Chat OnChat(Chat.Services.DTO.Chat dto)
        {
            // A null DTO, such as a failed lookup in OnNewMessage, yields null without raising any
            // event.
            if (dto == null) return null;
            Models.Chat chat;
            lock (_chats)
            {
                // Lookup and add share one lock, so two callbacks for the same new chat ID cannot
                // add it twice.
                chat = _chats.FirstOrDefault(c => c.ID == dto.ID);
                if (chat == null) _chats.Add(chat = new Models.Chat(dto));
                else chat.DTO = dto;
            }
            RaisePropertiesEvent?.Invoke();
            return chat;
        }

        private void OnNewMessage(Message dto)
        {
            // For an unknown chat, history from one minute before the send time is queried and
            // searched for the chat's ID; if it is not there, the message is still announced but
            // stored in no chat.
            var chat = FindChat(dto.ChatID) ?? OnChat(Service.GetChatHistory(dto.Sent.AddMinutes(-1))?.FirstOrDefault(c => c.ID == dto.ChatID));
            var message = new ChatMessage(dto);
            chat?.AddMessage(message);
            NewChatMessageEvent?.Invoke(message);
        }

        private void OnMessageUpdate(Message dto)
        {
            var message = new ChatMessage(dto);
            // Edits go through AddMessage on the known chat; for an unknown chat only the event
            // fires.
            FindChat(dto.ChatID)?.AddMessage(message);
            EditedMessageEvent?.Invoke(message);
        }

        private void OnUserAdded(int chatID, ChatMember member)
        {
            var chat = FindChat(chatID);
            if (chat == null) return;
            // The members list is created on demand, and an earlier entry for the same user is
            // removed first, so the list keeps one entry per user with the newest data.
            if (chat.DTO.Members == null) chat.DTO.Members = new List<ChatMember>();
            chat.DTO.Members.RemoveAll(m => m.UserID == member.UserID);
            chat.DTO.Members.Add(member);
            RaisePropertiesEvent?.Invoke();
        }

        private void OnUserRemoved(int chatID, int userID)
        {
            var chat = FindChat(chatID);
            if (chat == null) return;
            chat.DTO.Members?.RemoveAll(m => m.UserID == userID);
            // When the current user is the one removed, the chat leaves the local list entirely.
            if (userID == UserID) lock (_chats) _chats.Remove(chat);
            RaisePropertiesEvent?.Invoke();
        }

        private void OnUserTyping(int chatID, ChatMember member)
        {
            // A null member matches nothing, because its UserID comparison is false, so only the
            // event fires.
            var known = FindChat(chatID)?.DTO.Members?.FirstOrDefault(m => m.UserID == member?.UserID);
            if (known != null) known.Typing = member.Typing;
            MemberTypingEvent?.Invoke();
        }

        private void OnUserChangedState(int userID, ChatMember.StateEnum state)
        {
            // A user can sit in several chats; every entry for that user across all chats gets the
            // new state.
            foreach (var member in Chats.SelectMany(c => c.DTO.Members ?? new List<ChatMember>()).Where(m => m.UserID == userID))
                member.State = state;
            RaisePropertiesEvent?.Invoke();
        }

        public void Dispose()
        {
            try
            {
                // A failing Unsubscribe is logged and does not stop the client from being
                // disposed.
                if (_subscribed && ChatServiceClient != null) Service.Unsubscribe(UserID);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "ChatServiceHandler.Dispose()");
            }
            _subscribed = false;
            ChatServiceClient?.Dispose();
        }
    }
}
