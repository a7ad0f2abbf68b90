/*
 * Shared helpers for the identity server clients: building a URI under the configured IdentityURL,
 * and turning a reply into a JObject. A 400 or 401 reply becomes AuthenticationException, and
 * other failure codes become HttpRequestException through EnsureSuccessStatusCode. A success body
 * that isn't JSON makes the parse throw.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;

namespace Authentication
{
    /// <summary>
    /// Routes of the identity server at the configured IdentityURL, and the reading of its answers.
    /// </summary>
    internal static class IdentityServer
    {
        public static Uri Route(IConfiguration configuration, string route)
        {
            string identityUrl = configuration["IdentityURL"] ?? throw new InvalidOperationException("IdentityURL is not configured.");
            // Trimming trailing slashes means a configured URL with or without a final slash
            // yields exactly one slash before the route.
            return new Uri(identityUrl.TrimEnd('/') + "/" + route);
        }

        public static async Task<JObject> ReadAsync(HttpResponseMessage response)
        {
            string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.Unauthorized)
            {
                JObject error = TryParse(text);
                // The message is error_description when present, otherwise error, otherwise the
                // HTTP reason phrase; the reason phrase is also used when the body isn't JSON.
                throw new AuthenticationException((string)error?["error_description"] ?? (string)error?["error"] ?? response.ReasonPhrase);
            }
            response.EnsureSuccessStatusCode();
            return JObject.Parse(text);
        }

        private static JObject TryParse(string text)
        {
            try
            {
                return JObject.Parse(text);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
