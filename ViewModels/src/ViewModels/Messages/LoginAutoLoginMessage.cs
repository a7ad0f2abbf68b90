/*
 * Message carrying one boolean AutoLogin flag, given to its constructor.
 */
namespace ViewModels.Messages
{
    public class LoginAutoLoginMessage
    {
        public LoginAutoLoginMessage(bool autoLogin)
        {
            AutoLogin = autoLogin;
        }

        public bool AutoLogin { get; set; }
    }
}
