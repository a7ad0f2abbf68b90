/*
 * Wraps chat and message records for binding. Chat holds its messages in an observable collection
 * and works out the unread count from them. ChatMessage exposes its record's fields, the local
 * send time and the decoded text. Replacing either DTO raises a change for every property, since
 * all of them read from it. AddMessage matches on MessageID, so an edited message is updated in
 * place rather than shown twice.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Chat.Services.DTO.Messages;
using GalaSoft.MvvmLight;

namespace Models
{
    /// <summary>A chat the user takes part in, with the messages received so far.</summary>
    public class Chat : ObservableObject
    {
        private global::Chat.Services.DTO.Chat _dto;

        public Chat(global::Chat.Services.DTO.Chat dto)
        {
            _dto = dto;
        }

        public global::Chat.Services.DTO.Chat DTO
        {
            get => _dto;
            // An empty property name tells bindings that every property changed.
            set { _dto = value; RaisePropertyChanged(string.Empty); }
        }

        public int ID => _dto.ID;
        public string Name => _dto.Name;
        public ObservableCollection<ChatMessage> Messages { get; } = new ObservableCollection<ChatMessage>();
        /// <summary>
        /// Counted again on each read. RaiseUnreadMessegs must be called after a message's
        /// HasBeenRead changes for bindings to show the new count.
        /// </summary>
        public int UnreadMessegesCount => Messages.Count(m => !m.HasBeenRead);

        /// <summary>Adds the message, or takes the new text of one already shown (an edit).</summary>
        public void AddMessage(ChatMessage message)
        {
            // A linear search, so each add costs as much as the number of messages so far. For
            // example, an edit of a message already listed finds it and replaces its DTO instead
            // of adding a duplicate.
            var known = Messages.FirstOrDefault(m => m.MessageID == message.MessageID);
            if (known != null) known.DTO = message.DTO;
            else Messages.Add(message);
            RaiseUnreadMessegs();
        }

        public void RaiseUnreadMessegs() => RaisePropertyChanged(nameof(UnreadMessegesCount));
    }

    /// <summary>A chat message; the text is kept encoded in the record.</summary>
    public class ChatMessage : ObservableObject
    {
        private global::Chat.Services.DTO.Message _dto;

        public ChatMessage(global::Chat.Services.DTO.Message dto)
        {
            _dto = dto;
        }

        public global::Chat.Services.DTO.Message DTO
        {
            get => _dto;
            set { _dto = value; RaisePropertyChanged(string.Empty); }
        }

        public Guid MessageID => _dto.MessageID;
        public int ChatID => _dto.ChatID;
        public int SenderID => _dto.SenderID;
        /// <summary>
        /// UTC times are converted to local time; Local and Unspecified values are shown unchanged.
        /// </summary>
        public DateTime Sent => _dto.Sent.Kind == DateTimeKind.Utc ? _dto.Sent.ToLocalTime() : _dto.Sent;
        public bool Edited => _dto.Edited;
        public bool IsDeleted => _dto.Deleted.HasValue;
        public global::Chat.Services.DTO.MessageType Type => _dto.Type;
        /// <summary>
        /// Only Text messages with non-null text decode to a string; every other message gives
        /// null.
        /// </summary>
        public string Text => _dto.Type == global::Chat.Services.DTO.MessageType.Text && _dto.Text != null ? MessageCoder.DecodeText(_dto.Text) : null;

        public bool HasBeenRead
        {
            get => _dto.Read;
            // Setting the same value raises nothing, and the parent chat's unread count is not
            // raised from here.
            set { if (_dto.Read == value) return; _dto.Read = value; RaisePropertyChanged(); }
        }
    }
}
