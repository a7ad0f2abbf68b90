/*
 * Message carrying a mail address string and a success flag, both settable.
 */
namespace ViewModels.Messages
{
    public class GoogleAuthenticationResponseMessage
    {
        public string AuthenticatedMailAdress { get; set; }
        public bool IsSuccess { get; set; }
    }
}
