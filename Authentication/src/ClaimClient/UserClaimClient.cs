/*
 * Fetches the current user's claims from the identity server's userinfo endpoint, sending the
 * access token as a bearer token, and flattens the JSON reply into Claim objects. Route building
 * and error handling come from IdentityServer, so a 400 or 401 reply surfaces as
 * AuthenticationException.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;

namespace Authentication.ClaimClient
{
    /// <summary>
    /// Reads {IdentityURL}/connect/userinfo: one claim per value, an array giving one claim per element.
    /// </summary>
    public class UserClaimClient : IUserClaimClient
    {
        private readonly HttpClient httpClient;
        private readonly IConfiguration configuration;

        public UserClaimClient(HttpClient httpClient, IConfiguration configuration)
        {
            this.httpClient = httpClient;
            this.configuration = configuration;
        }

        public async Task<List<Claim>> GetUserClaimsAsync(string accessToken)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, IdentityServer.Route(configuration, "connect/userinfo"));
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            using (HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false))
            {
                JObject claims = await IdentityServer.ReadAsync(response).ConfigureAwait(false);
                // For example, {"sub":"7","role":["a","b"]} gives three claims: sub=7, role=a and
                // role=b. A nested object becomes a single claim holding its JSON text.
                return claims.Properties()
                    .SelectMany(p => p.Value is JArray values ? values.Select(v => new Claim(p.Name, v.ToString())) : new[] { new Claim(p.Name, p.Value.ToString()) })
                    .ToList();
            }
        }
    }
}
