using System.Threading.Tasks;

namespace Authentication
{
    /// <summary>
    /// Asks the identity server for tokens. A refusal throws System.Security.Authentication.AuthenticationException,
    /// an unreachable or failing server HttpRequestException.
    /// </summary>
    public interface ILoginClient
    {
        Task<IToken> LoginAsync(string userName, string password);
        Task<IToken> RefreshAsync(string refreshToken);
    }
}
