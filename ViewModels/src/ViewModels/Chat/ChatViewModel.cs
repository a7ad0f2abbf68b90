/*
 * Runs the chat tab on top of whichever chat service handler the current context holds. The
 * constructor attaches once context loading reports 100, and every read of ChatService checks for
 * a new handler and re-attaches when it changed. Attaching moves the four service event handlers
 * to the new handler, closes all windows, clears the chats and lists the handler's chats again.
 * Chats holds one instance per chat ID, which AddChat enforces, and each ChatWindowViewModel reads
 * that instance. The import window adds people to the chat of ActiveChatWindow, or starts a new
 * chat when ActiveChatWindow is null. Service events are moved to the UI thread through OnUI.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Helpers;
using Models;
using ViewModels.Globals;
using ViewModels.Messages;

namespace ViewModels
{
    /// <summary>
    /// The chat tab: finds colleagues, keeps the user's chats and their open windows, counts unread
    /// messages and adds people to a chat; all service work goes through the IChatServiceHandler.
    /// </summary>
    public class ChatViewModel : ViewModelBase
    {
        /// <summary>
        /// Set only by Attach, so this field and the event subscriptions always belong to the same
        /// handler.
        /// </summary>
        private IChatServiceHandler _chatService;
        private string _searchText;
        private EmployeeElement _selectedEmployee;
        private Models.Chat _selectedChat;
        private RelayCommand<object> _openChatCommand;
        private RelayCommand _newGroupChatCommand, _addToChatCommand, _removeFromChatCommand, _closeImportContactWindowCommand;

        public ChatViewModel(IGlobalProperty globalProperty)
        {
            GlobalProperty = globalProperty;
            // Attach returns at once when the handler is unchanged, so repeated 100% messages do
            // not subscribe twice.
            Messenger.Default.Register<ContextLoadingProgressMessage>(this, m => { if (m.Progress == 100) Attach(FindChatService()); });
        }

        public IGlobalProperty GlobalProperty { get; set; }

        public ObservableCollection<Models.Chat> Chats { get; } = new ObservableCollection<Models.Chat>();
        public List<ChatWindowViewModel> OpenWindows { get; } = new List<ChatWindowViewModel>();

        /// <summary>The chat window used last: the import window adds people to its chat.</summary>
        public ChatWindowViewModel ActiveChatWindow { get; set; }

        public Action OpenImportContactWindowAction { get; set; }
        public Action CloseImportContactWindowAction { get; set; }
        public Action<Models.Chat, ChatWindowViewModel> OpenChatWindowAction { get; set; }

        /// <summary>
        /// Falls back from the logged-in contact to the global employee, then to 0 when neither is
        /// known.
        /// </summary>
        public int MyID => GlobalProperty.CurrentContext?.DataContext?.LoggedInContact?.ID ?? GlobalProperty.Employee?.ID ?? 0;

        public IChatServiceHandler ChatService
        {
            get
            {
                // Re-checked on every read, so any caller can trigger Attach, which closes windows
                // and clears Chats when the context has a new handler.
                var handler = FindChatService();
                if (handler != _chatService) Attach(handler);
                return _chatService;
            }
        }

        /// <summary>
        /// Reads a snapshot of the contact elements and keeps employees other than the user. It
        /// yields an empty sequence when there is no context, so the search and import lists show
        /// nothing.
        /// </summary>
        private IEnumerable<EmployeeElement> Employees =>
            GlobalProperty.CurrentContext?.DataContext?.ContactElements.Snapshot().OfType<EmployeeElement>().Where(e => e.IsEmployee && e.ID != MyID)
            ?? Enumerable.Empty<EmployeeElement>();

        #region Search

        public string SearchText
        {
            get => _searchText;
            // Set returns false when the value is unchanged, so SearchResults is only re-raised on
            // a real change.
            set { if (Set(ref _searchText, value)) RaisePropertyChanged(nameof(SearchResults)); }
        }

        /// <summary>Colleagues and group chats whose name holds the search text.</summary>
        public List<object> SearchResults
        {
            get
            {
                // Blank or whitespace text gives an empty list, not every colleague.
                if (string.IsNullOrWhiteSpace(SearchText)) return new List<object>();
                // Matches a case-insensitive substring of the trimmed text; for " sa " the text
                // "sa" matches a chat named "Sales". Null names never match.
                bool Match(string name) => name != null && name.IndexOf(SearchText.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
                // Colleagues come first, sorted by name, then matching chats in the order Chats
                // holds them.
                return Employees.Where(e => Match(e.Name)).OrderBy(e => e.Name).Cast<object>()
                    .Concat(Chats.Where(c => Match(c.Name))).ToList();
            }
        }

        #endregion

        #region Chats and unread messages

        public Models.Chat SelectedChat { get => _selectedChat; set => Set(ref _selectedChat, value); }

        /// <summary>
        /// Summed afresh on every read; callers must raise the change themselves through
        /// RaiseUnreadMessegesCount or UpdateUnreadCount.
        /// </summary>
        public int UnreadMessegesCount => Chats.Sum(c => c.UnreadMessegesCount);

        public void RaiseUnreadMessegesCount() => RaisePropertyChanged(nameof(UnreadMessegesCount));

        public RelayCommand<object> OpenChatCommand => _openChatCommand ??= new RelayCommand<object>(OpenChat);

        /// <summary>Opens the chat with a colleague (made on the server when new) or an existing chat.</summary>
        public void OpenChat(object item)
        {
            var service = ChatService;
            if (service == null || item == null) return;
            try
            {
                // A known chat is shown as is. For a contact, the service is asked for the chat of
                // the user and that contact, passing a null chat ID. Any other item yields null
                // and nothing opens.
                var chat = item switch
                {
                    Models.Chat known => known,
                    IContactNode contact => service.GetChat(new List<int> { MyID, contact.ID }, null),
                    _ => null
                };
                if (chat != null) ShowChat(chat);
            }
            catch (Exception e)
            {
                // A failed service call is only logged; no window opens.
                Logger.LogError(e, "ChatViewModel.OpenChat");
            }
        }

        public void ShowChat(Models.Chat chat)
        {
            // Replaces the argument with the instance already listed for that ID, so an existing
            // window is found and reused.
            chat = AddChat(chat);
            var window = OpenWindows.FirstOrDefault(w => w.Chat.ID == chat.ID);
            if (window != null)
            {
                // An open window for this chat is restored rather than opened twice.
                window.RestoreWindowAction?.Invoke();
            }
            else
            {
                window = new ChatWindowViewModel(chat, this);
                OpenWindows.Add(window);
                // The history window defaults to 30 days when no setting is reachable. With 30,
                // messages are requested from 30 days before now.
                var days = GlobalProperty.CurrentContext?.CurrentSettings?.EmployeeSetting?.ChatSettings?.MaxHistoryDays ?? 30;
                var service = ChatService;
                // The history is requested on a thread-pool task, so the window opens without
                // waiting for it.
                Task.Run(() => service?.GetChatMessages(chat.ID, DateTime.Now.AddDays(-days)));
                OpenChatWindowAction?.Invoke(chat, window);
            }
            // Set for both new and reused windows, so a following AddToChat targets this chat.
            ActiveChatWindow = window;
            SelectedChat = chat;
        }

        /// <summary>The known chat of that ID (its data renewed), or the chat itself once added.</summary>
        private Models.Chat AddChat(Models.Chat chat)
        {
            var known = Chats.FirstOrDefault(c => c.ID == chat.ID);
            if (known == null)
            {
                Chats.Add(chat);
                return chat;
            }
            // Keeps the listed instance, which windows and bindings hold, and copies only the
            // newer DTO into it.
            if (!ReferenceEquals(known, chat)) known.DTO = chat.DTO;
            return known;
        }

        private void OnNewMessage(ChatMessage message)
        {
            // Handler events are posted to the UI thread because Chats and the windows are bound
            // to the view.
            OnUI(() =>
            {
                var chat = Chats.FirstOrDefault(c => c.ID == message.ChatID);
                if (chat == null)
                {
                    // A message for an unlisted chat fetches that chat by ID. If the fetch returns
                    // null, the message is dropped.
                    chat = ChatService?.GetChat(null, message.ChatID);
                    if (chat == null) return;
                    chat = AddChat(chat);
                }
                // Taken before the next line marks the user's own messages read, so only others'
                // unread messages bring the window to the top.
                var incoming = message.SenderID != MyID && !message.HasBeenRead;
                if (message.SenderID == MyID) message.HasBeenRead = true;
                chat.AddMessage(message);
                var window = OpenWindows.FirstOrDefault(w => w.Chat.ID == chat.ID);
                window?.ScrollToBottomAction?.Invoke();
                if (incoming) window?.BringWindowOnTopAction?.Invoke();
                UpdateUnreadCount();
            });
        }

        private void OnEditedMessage(ChatMessage message)
        {
            // Only listed chats take edited messages; the unread count is not refreshed here.
            OnUI(() => Chats.FirstOrDefault(c => c.ID == message.ChatID)?.AddMessage(message));
        }

        public void UpdateUnreadCount()
        {
            RaiseUnreadMessegesCount();
            // Also tells the main window the new total for its taskbar icon.
            Messenger.Default.Send(new MainUpdateTaskbarIconMessage(UnreadMessegesCount));
        }

        #endregion

        #region Add people (import contact window)

        public EmployeeElement SelectedEmployee { get => _selectedEmployee; set => Set(ref _selectedEmployee, value); }

        /// <summary>
        /// Null after NewGroupChatCommand, which makes AddToChat start a new chat instead of
        /// inviting.
        /// </summary>
        private Models.Chat ImportChat => ActiveChatWindow?.Chat;

        /// <summary>
        /// Empty when there is no chat or its member list is null.
        /// </summary>
        private List<int> MemberIDs => ImportChat?.DTO.Members?.Select(m => m.UserID).ToList() ?? new List<int>();

        /// <summary>
        /// AvailableContacts and PeopleInChat split Employees by membership, so with no chat every
        /// colleague is available and none is in the chat.
        /// </summary>
        public List<EmployeeElement> AvailableContacts => Employees.Where(e => !MemberIDs.Contains(e.ID)).OrderBy(e => e.Name).ToList();
        public List<EmployeeElement> PeopleInChat => Employees.Where(e => MemberIDs.Contains(e.ID)).OrderBy(e => e.Name).ToList();

        public void RaiseContacts()
        {
            RaisePropertyChanged(nameof(AvailableContacts));
            RaisePropertyChanged(nameof(PeopleInChat));
        }

        /// <summary>
        /// Clears the active window first so the import window starts a new chat, then refreshes
        /// both lists before showing it.
        /// </summary>
        public RelayCommand NewGroupChatCommand => _newGroupChatCommand ??= new RelayCommand(() => { ActiveChatWindow = null; RaiseContacts(); OpenImportContactWindowAction?.Invoke(); });
        public RelayCommand AddToChatCommand => _addToChatCommand ??= new RelayCommand(AddToChat);
        public RelayCommand RemoveFromChatCommand => _removeFromChatCommand ??= new RelayCommand(RemoveFromChat);
        public RelayCommand CloseImportContactWindowCommand => _closeImportContactWindowCommand ??= new RelayCommand(() => CloseImportContactWindowAction?.Invoke());

        /// <summary>Invites the selected colleague to the chat; without a chat, starts one with them.</summary>
        public void AddToChat()
        {
            var employee = SelectedEmployee;
            var service = ChatService;
            if (employee == null || service == null) return;
            try
            {
                var chat = ImportChat;
                if (chat == null)
                {
                    // Opening the chat makes ShowChat set ActiveChatWindow, so the next colleague
                    // added is invited into this new chat.
                    OpenChat(employee);
                }
                else if (!MemberIDs.Contains(employee.ID))
                {
                    // The invite goes to the server first; if it throws, the local member list is
                    // left unchanged and the error is logged.
                    service.IntiveToChat(chat.ID, employee.ID);
                    // The member is also recorded locally, so both lists update without reloading
                    // the chat.
                    chat.DTO.Members ??= new List<global::Chat.Services.DTO.ChatMember>();
                    chat.DTO.Members.Add(new global::Chat.Services.DTO.ChatMember { UserID = employee.ID, Name = employee.Name });
                }
                SelectedEmployee = null;
                RaiseContacts();
            }
            catch (Exception e)
            {
                Logger.LogError(e, "ChatViewModel.AddToChat");
            }
        }

        public void RemoveFromChat()
        {
            var employee = SelectedEmployee;
            var chat = ImportChat;
            if (employee == null || chat == null || ChatService == null) return;
            try
            {
                // The server call comes first, so a failed kick leaves the local member list as it
                // was.
                ChatService.KickFromChat(chat.ID, employee.ID);
                chat.DTO.Members?.RemoveAll(m => m.UserID == employee.ID);
                SelectedEmployee = null;
                RaiseContacts();
            }
            catch (Exception e)
            {
                Logger.LogError(e, "ChatViewModel.RemoveFromChat");
            }
        }

        #endregion

        #region Chat service

        private IChatServiceHandler FindChatService() => GlobalProperty.CurrentContext?.CommunicatorHandler?.ChatServiceHandler;

        /// <summary>Listens to another chat service (a new log-in or company): the old chats go.</summary>
        private void Attach(IChatServiceHandler handler)
        {
            // The same handler is a no-op, which keeps events from being subscribed twice.
            if (handler == _chatService) return;
            if (_chatService != null)
            {
                _chatService.NewChatMessageEvent -= OnNewMessage;
                _chatService.EditedMessageEvent -= OnEditedMessage;
                _chatService.MemberTypingEvent -= OnMemberTyping;
                _chatService.RaisePropertiesEvent -= OnRaiseProperties;
                OnUI(() =>
                {
                    // Iterates a copy because a window's close path runs WindowIsClosed, which
                    // removes it from OpenWindows.
                    foreach (var window in OpenWindows.ToList()) window.CloseWindowAction?.Invoke();
                    OpenWindows.Clear();
                    Chats.Clear();
                    UpdateUnreadCount();
                });
            }
            _chatService = handler;
            // A null handler leaves the tab empty and unsubscribed until a later Attach.
            if (handler == null) return;
            handler.NewChatMessageEvent += OnNewMessage;
            handler.EditedMessageEvent += OnEditedMessage;
            handler.MemberTypingEvent += OnMemberTyping;
            handler.RaisePropertiesEvent += OnRaiseProperties;
            // Chats are listed on the UI thread, like every other change to Chats.
            OnUI(TakeChats);
        }

        /// <summary>Lists the chats the handler holds: those read at log-in and those the service reports.</summary>
        private void TakeChats() => (_chatService as Handlers.ChatServiceHandler)?.Chats.ForEach(c => AddChat(c));

        private void OnMemberTyping() => OnUI(() => OpenWindows.ForEach(w => w.RaiseTyping()));

        /// <summary>
        /// An empty property name tells bindings that every property changed, so search, counts and
        /// contact lists all refresh.
        /// </summary>
        private void OnRaiseProperties() => OnUI(() => { TakeChats(); RaisePropertyChanged(string.Empty); OpenWindows.ForEach(w => w.RaiseTyping()); });

        internal static void OnUI(Action action)
        {
            // With no UI dispatcher set up, the action runs inline on the caller's thread.
            // Otherwise MVVM Light runs it directly on the UI thread or posts it there.
            if (DispatcherHelper.UIDispatcher == null) action();
            else DispatcherHelper.CheckBeginInvokeOnUI(action);
        }

        #endregion
    }
}
