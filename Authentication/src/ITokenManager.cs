using System.Threading.Tasks;

namespace Authentication
{
    public interface ITokenManager
    {
        /// <summary>Logs the user in and keeps the token; a refusal throws AuthenticationException.</summary>
        Task LoginAsync(string userName, string password);

        bool IsAuthTokenTokenValid();

        /// <summary>A valid access token, renewed with the refresh token when expired; null when none can be had.</summary>
        string GetAccessToken();

        void Logout();
    }
}
