using System.Net;

namespace CredentialManager
{
    /// <summary>The user's saved log-ins, each under a target name.</summary>
    public interface IManageCredentials
    {
        void SaveCredentials(string target, string userName, string password);

        /// <summary>The saved log-in of the target, or null.</summary>
        NetworkCredential GetCredentials(string target);

        void DeleteCredentials(string target);
    }
}
