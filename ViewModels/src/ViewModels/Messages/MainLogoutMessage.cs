/*
 * Message carrying one boolean, RemoveUserInformation, which is set by its constructor and stays
 * settable.
 */
namespace ViewModels.Messages
{
    public class MainLogoutMessage
    {
        public MainLogoutMessage(bool removeUserInformation)
        {
            RemoveUserInformation = removeUserInformation;
        }

        public bool RemoveUserInformation { get; set; }
    }
}
