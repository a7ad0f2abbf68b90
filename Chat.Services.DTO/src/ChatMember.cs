/*
 * Plain data record for one chat participant, holding a typing flag and a presence state.
 */
namespace Chat.Services.DTO
{
    public class ChatMember
    {
        public int UserID { get; set; }

        public string Name { get; set; }

        public bool Typing { get; set; }

        public string CompanyName { get; set; }

        public StateEnum State { get; set; }

        /// <summary>
        /// Nested, so outside code names it ChatMember.StateEnum; Available (0) is the default
        /// value.
        /// </summary>
        public enum StateEnum { Available, Busy, Offline }
    }
}
