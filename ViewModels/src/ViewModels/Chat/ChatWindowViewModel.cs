/*
 * Backs a single chat window that ChatViewModel.ShowChat creates, one per chat ID. The window
 * sends text, files and emoji through the parent's ChatService, read fresh on each use. The view
 * supplies the Action properties, which the commands and the parent call to scroll, close, restore
 * or raise the window. Typing is reported once per spell: StartTyping notifies the server,
 * WatchTyping waits for a pause of TypingTimeout, and StopTyping sends the end. The window also
 * ends the spell when a message is sent or it closes. MessagesRead updates the local state and
 * badge first and the server in the background.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Chat.Services.DTO.Messages;
using Chat.Services.DTO.Messages.MessageArgs;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Helpers;
using Models;
using ViewModels.Handlers;

namespace ViewModels
{
    /// <summary>One open chat: sends text, files and emoji, tells the others when the user types, marks messages read.</summary>
    public class ChatWindowViewModel : ViewModelBase
    {
        public static readonly IReadOnlyList<string> Emojis = new[]
        {
            "\U0001F600", "\U0001F602", "\U0001F60A", "\U0001F609", "\U0001F60D", "\U0001F618", "\U0001F61B", "\U0001F60E",
            "\U0001F622", "\U0001F620", "\U0001F62E", "\U0001F644", "\U0001F44D", "\U0001F44E", "\U0001F44F", "\U0001F64F",
            "\u2764", "\U0001F389", "\u2615", "\U0001F4DE"
        };

        /// <summary>
        /// A typing spell ends between one and two timeouts after the last StartTyping call,
        /// depending on where the pause falls within WatchTyping's delays.
        /// </summary>
        public static readonly TimeSpan TypingTimeout = TimeSpan.FromSeconds(3);

        private string _messageText;
        /// <summary>
        /// True while the server has been told the user is typing; it guards against repeat start
        /// and stop calls.
        /// </summary>
        private bool _typing;
        private DateTime _lastKey;
        private RelayCommand _sendMessageCommand, _openEmojiCommand, _sendFileCommand, _addPeopleCommand, _leaveChatCommand, _closeCommand;
        private RelayCommand<string> _insertEmojiCommand;
        private RelayCommand<ChatMessage> _downloadAttachmentCommand;

        public ChatWindowViewModel(Models.Chat chat, ChatViewModel chatViewModel)
        {
            Chat = chat;
            ChatViewModel = chatViewModel;
        }

        public Models.Chat Chat { get; }
        public ChatViewModel ChatViewModel { get; }
        /// <summary>
        /// Read through the parent each time, so a handler swap there is picked up here.
        /// </summary>
        private IChatServiceHandler ChatService => ChatViewModel.ChatService;

        public string MessageText { get => _messageText; set => Set(ref _messageText, value); }

        /// <summary>The names of the other members typing now.</summary>
        public string TypingText => string.Join(", ", Chat.DTO.Members?.Where(m => m.Typing && m.UserID != ChatViewModel.MyID).Select(m => m.Name) ?? Enumerable.Empty<string>());

        public void RaiseTyping() => RaisePropertyChanged(nameof(TypingText));

        public Action ScrollToBottomAction { get; set; }
        public Action OpenImportContactAction { get; set; }
        public Action OpenEmojiWindowAction { get; set; }
        public Action CloseEmojiWindowAction { get; set; }
        public Action OpenFileTransferAction { get; set; }
        public Action FocusTextAreaAction { get; set; }
        public Action LeaveChatAction { get; set; }
        public Action CloseWindowAction { get; set; }
        public Action BringWindowOnTopAction { get; set; }
        public Action RestoreWindowAction { get; set; }

        public RelayCommand SendMessageCommand => _sendMessageCommand ??= new RelayCommand(SendMessage);
        public RelayCommand OpenEmojiCommand => _openEmojiCommand ??= new RelayCommand(() => OpenEmojiWindowAction?.Invoke());
        public RelayCommand<string> InsertEmojiCommand => _insertEmojiCommand ??= new RelayCommand<string>(InsertEmoji);
        public RelayCommand SendFileCommand => _sendFileCommand ??= new RelayCommand(() => OpenFileTransferAction?.Invoke());
        /// <summary>
        /// The saved path is discarded here; failures are logged inside DownloadAttachment.
        /// </summary>
        public RelayCommand<ChatMessage> DownloadAttachmentCommand => _downloadAttachmentCommand ??= new RelayCommand<ChatMessage>(async m => await DownloadAttachment(m));
        public RelayCommand AddPeopleCommand => _addPeopleCommand ??= new RelayCommand(AddPeople);
        public RelayCommand LeaveChatCommand => _leaveChatCommand ??= new RelayCommand(LeaveChat);
        public RelayCommand CloseCommand => _closeCommand ??= new RelayCommand(() => CloseWindowAction?.Invoke());

        /// <summary>Sends the typed text (blank text is not sent) and clears the box.</summary>
        public void SendMessage()
        {
            // Trimmed before the check, so text of only spaces is neither sent nor cleared.
            var text = MessageText?.Trim();
            if (string.IsNullOrEmpty(text) || ChatService == null) return;
            try
            {
                ChatService.SendMessage(Chat.ID, text);
                // The box is cleared only after a successful send; on failure the text stays so
                // the user can resend.
                MessageText = string.Empty;
                // Sending ends the typing spell at once rather than waiting for the timeout.
                StopTyping();
                ScrollToBottomAction?.Invoke();
            }
            catch (Exception e)
            {
                Logger.LogError(e, "ChatWindowViewModel.SendMessage");
                MessageHandler.ShowErrorMessage(StaticTranslations.Instance.Translate("Chat"), StaticTranslations.Instance.Translate("The message could not be sent."));
            }
        }

        /// <summary>Sends each chosen file as an attachment, under its file name.</summary>
        public void SendFiles(Stream[] files, string[] fileNames)
        {
            if (files == null || ChatService == null) return;
            for (int i = 0; i < files.Length; i++)
            {
                // Each stream is disposed after its file is sent, even when sending fails. A
                // failure is logged and the loop goes on with the next file.
                using (var stream = files[i])
                using (var memory = new MemoryStream())
                {
                    try
                    {
                        stream.CopyTo(memory);
                        // Keeps only the file-name part of the given path. When no name is given,
                        // the index is used, so the first file becomes "file1".
                        var name = fileNames != null && i < fileNames.Length ? Path.GetFileName(fileNames[i]) : $"file{i + 1}";
                        // The whole file is buffered in memory before one send call.
                        ChatService.SendAttachment(Chat.ID, name, memory.ToArray());
                    }
                    catch (Exception e)
                    {
                        Logger.LogError(e, "ChatWindowViewModel.SendFiles");
                    }
                }
            }
        }

        /// <summary>Saves the attachment of a message in the chat download folder.</summary>
        public async Task<string> DownloadAttachment(ChatMessage message)
        {
            // Only attachment messages are downloaded; others return null.
            if (message?.Type != global::Chat.Services.DTO.MessageType.Attachment || ChatService == null) return null;
            try
            {
                // The message text carries the encoded attachment ID and file name.
                var args = MessageCoder.Decode<AttachmentArgs>(message.DTO.Text);
                var data = await ChatService.DownloadAttachment(args.AttachmentID);
                var settings = ChatViewModel.GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.ChatSettings;
                // An empty DownloadPath setting falls back to the settings' default folder.
                var folder = string.IsNullOrEmpty(settings.DownloadPath) ? settings.GetDefaultDownloadPath() : settings.DownloadPath;
                // Creates the folder if needed; this does nothing when it already exists.
                Directory.CreateDirectory(folder);
                // Path.GetFileName drops any directory part of the sent name, so the file lands in
                // the chosen folder. A file of the same name there is overwritten.
                var path = Path.Combine(folder, Path.GetFileName(args.Filename));
                File.WriteAllBytes(path, data);
                return path;
            }
            catch (Exception e)
            {
                Logger.LogError(e, "ChatWindowViewModel.DownloadAttachment");
                // Any failure, including a missing setting along the chain, is logged and reported
                // as null.
                return null;
            }
        }

        public void InsertEmoji(string emoji)
        {
            // Appends at the end of the text, not at a cursor position.
            MessageText = (MessageText ?? string.Empty) + emoji;
            CloseEmojiWindowAction?.Invoke();
            FocusTextAreaAction?.Invoke();
        }

        /// <summary>Tells the others the user types; stops telling after a pause of TypingTimeout.</summary>
        public void StartTyping()
        {
            // Updated on every call, even mid-spell, which is what keeps WatchTyping waiting.
            _lastKey = DateTime.Now;
            if (_typing || ChatService == null) return;
            // Set before the server call, so a failed start still ends with a StopTyping after the
            // pause.
            _typing = true;
            try
            {
                ChatService.StartTyping(Chat.ID);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "ChatWindowViewModel.StartTyping");
            }
            WatchTyping();
        }

        private async void WatchTyping()
        {
            // For example, keys at 0s and 2s: at 3s the pause is 1s, so it waits again, and at 6s
            // the pause is 4s, so the spell ends. The loop also ends early once StopTyping has
            // cleared _typing.
            while (_typing && DateTime.Now - _lastKey < TypingTimeout)
                await Task.Delay(TypingTimeout);
            StopTyping();
        }

        private void StopTyping()
        {
            // Makes StopTyping safe to call from send, close and the watcher, because only the
            // first call reaches the server.
            if (!_typing) return;
            _typing = false;
            try
            {
                ChatService?.StopTyping(Chat.ID);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "ChatWindowViewModel.StopTyping");
            }
        }

        /// <summary>Marks the chat's unread messages read, here and on the server, and updates the badge.</summary>
        public void MessagesRead()
        {
            // The list is taken before marking, so only the messages changed here go to the
            // server.
            var unread = Chat.Messages.Where(m => !m.HasBeenRead).ToList();
            if (unread.Count == 0) return;
            unread.ForEach(m => m.HasBeenRead = true);
            // The local change and badge come first, so the count drops at once without waiting
            // for the server.
            Chat.RaiseUnreadMessegs();
            ChatViewModel.UpdateUnreadCount();
            var service = ChatService;
            // IDs and service are captured before the task so the background call does not read
            // the chat or parent later.
            var ids = unread.Select(m => m.MessageID).ToList();
            Task.Run(() =>
            {
                try
                {
                    // A server failure is only logged; the messages stay read locally.
                    service?.MessagesRead(ids);
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "ChatWindowViewModel.MessagesRead");
                }
            });
        }

        public void ThisWindowHadFocus()
        {
            // Makes this window the target of the import window and the selected chat of the tab.
            ChatViewModel.ActiveChatWindow = this;
            ChatViewModel.SelectedChat = Chat;
        }

        public void WindowIsClosed()
        {
            // Ends the typing spell so the others stop seeing the user as typing.
            StopTyping();
            // Once removed, the next ShowChat for this chat creates a new window.
            ChatViewModel.OpenWindows.Remove(this);
            // Keeps the import window from adding people to a closed chat.
            if (ChatViewModel.ActiveChatWindow == this) ChatViewModel.ActiveChatWindow = null;
        }

        private void AddPeople()
        {
            // Targets the import window at this chat before its lists are refreshed and it is
            // opened.
            ChatViewModel.ActiveChatWindow = this;
            ChatViewModel.RaiseContacts();
            OpenImportContactAction?.Invoke();
        }

        /// <summary>Leaves the chat on the server and closes its window.</summary>
        public void LeaveChat()
        {
            try
            {
                ChatService?.KickFromChat(Chat.ID, ChatViewModel.MyID);
                // Removed from the tab's list even when no service is attached.
                ChatViewModel.Chats.Remove(Chat);
                ChatViewModel.UpdateUnreadCount();
            }
            catch (Exception e)
            {
                Logger.LogError(e, "ChatWindowViewModel.LeaveChat");
            }
            // The window is left even when the server call failed.
            LeaveChatAction?.Invoke();
        }
    }
}
