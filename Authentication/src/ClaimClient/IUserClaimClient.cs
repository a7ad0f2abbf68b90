using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Authentication.ClaimClient
{
    public interface IUserClaimClient
    {
        /// <summary>The claims the identity server holds about the token's user.</summary>
        Task<List<Claim>> GetUserClaimsAsync(string accessToken);
    }
}
