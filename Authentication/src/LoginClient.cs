/*
 * Gets OAuth2 tokens from the identity server's token endpoint. LoginAsync and RefreshAsync only
 * build the form fields for their grant. RequestTokenAsync adds the client credentials from
 * configuration, posts the form, reads the reply through IdentityServer and builds a Token. The
 * class uses its own HttpClient with a 30 second timeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;

namespace Authentication
{
    /// <summary>
    /// OAuth2 token client: the password grant to log in, the refresh_token grant to renew, both
    /// posted as form fields to {IdentityURL}/connect/token.
    /// </summary>
    public class LoginClient : ILoginClient
    {
        private readonly IConfiguration configuration;
        private readonly HttpClient httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public LoginClient(IConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public Task<IToken> LoginAsync(string userName, string password)
        {
            return RequestTokenAsync(new Dictionary<string, string>
            {
                ["grant_type"] = "password",
                ["username"] = userName,
                ["password"] = password,
                ["scope"] = "openid profile offline_access",
                ["wl_operator_id"] = configuration["WLoperatorID"]
            }, null);
        }

        public Task<IToken> RefreshAsync(string refreshToken)
        {
            return RequestTokenAsync(new Dictionary<string, string>
            {
                ["grant_type"] = "refresh_token",
                ["refresh_token"] = refreshToken
            }, refreshToken);
        }

        private async Task<IToken> RequestTokenAsync(Dictionary<string, string> form, string currentRefreshToken)
        {
            form["client_id"] = configuration["DefaultNamespace"];
            form["client_secret"] = configuration["ClientSecret"];
            var content = new FormUrlEncodedContent(form.Where(field => field.Value != null));
            using (HttpResponseMessage response = await httpClient.PostAsync(IdentityServer.Route(configuration, "connect/token"), content).ConfigureAwait(false))
            {
                JObject body = await IdentityServer.ReadAsync(response).ConfigureAwait(false);
                // The refresh token falls back to the one just used when the reply has none.
                // expires_in is in seconds, so 3600 gives an expiry one hour from now. A missing
                // expires_in gives an expiry of now, so Token.IsValid counts the token as expired
                // at once.
                return new Token
                {
                    AccessToken = (string)body["access_token"],
                    RefreshToken = (string)body["refresh_token"] ?? currentRefreshToken,
                    ExpiresUtc = DateTime.UtcNow.AddSeconds((double?)body["expires_in"] ?? 0)
                };
            }
        }
    }
}
