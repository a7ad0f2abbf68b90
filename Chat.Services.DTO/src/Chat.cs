/*
 * Plain data record for a chat, holding its identifier, timestamps, name and member list, with no
 * behavior.
 */
using System;
using System.Collections.Generic;

namespace Chat.Services.DTO
{
    public class Chat
    {
        public int ID { get; set; }

        public DateTime Created { get; set; }

        public DateTime LastActivity { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Defaults to null; nothing here creates the list.
        /// </summary>
        public List<ChatMember> Members { get; set; }
    }
}
