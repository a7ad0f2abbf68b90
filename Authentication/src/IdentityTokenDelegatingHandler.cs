/*
 * A message handler that doesn't pass requests to an inner handler. Instead it sends a copy of
 * each request through a separately injected HttpClient, after adding a bearer token from
 * ITokenManager and a default User-Agent. Getting the token may renew it over the network.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;

namespace Authentication
{
    /// <summary>
    /// Sends each request on through the given HttpClient, with the user's bearer token and the
    /// program's user agent.
    /// </summary>
    public class IdentityTokenDelegatingHandler : DelegatingHandler
    {
        private readonly IConfiguration configuration;
        private readonly HttpClient httpClient;
        private readonly ITokenManager tokenManager;

        public IdentityTokenDelegatingHandler(IConfiguration configuration, HttpClient httpClient, ITokenManager tokenManager)
        {
            this.configuration = configuration;
            this.httpClient = httpClient;
            this.tokenManager = tokenManager;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // HttpClient sends a request message once only, so the given client gets a copy.
            var forwarded = new HttpRequestMessage(request.Method, request.RequestUri) { Content = request.Content, Version = request.Version };
            // Headers are copied without validation, so values the original request accepted carry
            // over unchanged; content headers travel with the shared Content.
            foreach (var header in request.Headers)
                forwarded.Headers.TryAddWithoutValidation(header.Key, header.Value);
            // GetAccessToken blocks while it may refresh the token, so it runs on the thread pool.
            // When it returns null, the request goes out without an Authorization header.
            string accessToken = await Task.Run(() => tokenManager.GetAccessToken(), cancellationToken).ConfigureAwait(false);
            if (accessToken != null)
                forwarded.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            if (forwarded.Headers.UserAgent.Count == 0)
                forwarded.Headers.UserAgent.TryParseAdd($"{configuration["UserAgent"]}/{configuration["Version"]}");
            return await httpClient.SendAsync(forwarded, cancellationToken).ConfigureAwait(false);
        }
    }
}
