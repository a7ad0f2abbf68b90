/*
 * Exercises token login, renewal, storage and claim reading against an in-process HTTP server
 * whose reply each test scripts through Respond. Each test gets a fresh server, an in-memory token
 * store and a TokenManager whose configuration points the identity URL at that server, so a test
 * sees only its own requests. Results are checked three ways: through the manager's accessors,
 * through what reached the store, and through the Authorization header the server recorded. The
 * configuration also gives each run its own namespace, which the credential test uses as a folder
 * name and deletes afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading.Tasks;
using Authentication;
using Authentication.ClaimClient;
using CredentialManager;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace Communicator.Tests.Auth
{
    /// <summary>
    /// xUnit builds a new instance for each test, so the server, store and manager are never shared
    /// between tests; Dispose closes the listener.
    /// </summary>
    public class AuthenticationTests : IDisposable
    {
        private readonly IdentityTestServer server = new IdentityTestServer();
        private readonly MemoryStore store = new MemoryStore();
        private readonly IConfiguration configuration;
        private readonly TokenManager manager;

        public AuthenticationTests()
        {
            // DefaultNamespace carries a fresh GUID, so the credential test writes to a folder
            // that no other run uses.
            configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["IdentityURL"] = server.BaseUrl + "/",
                ["ClientSecret"] = "secret",
                ["DefaultNamespace"] = "CommunicatorTests-" + Guid.NewGuid().ToString("N"),
                ["WLoperatorID"] = "1"
            }).Build();
            // The manager starts from an empty Token, so until LoginAsync succeeds it takes
            // whatever the store holds, as TakesTheStoredTokenWhenItHasNone checks.
            manager = new TokenManager(new Token(), new LoginClient(configuration), store);
        }

        public void Dispose() => server.Dispose();

        /// <summary>
        /// Builds a 200 token reply whose refresh token is the access token prefixed with R-; for
        /// access A1 the refresh token is R-A1, which the refresh test matches in the request body.
        /// </summary>
        private static (int, string) TokenAnswer(string access, int expiresIn) => (200, $"{{\"access_token\":\"{access}\",\"token_type\":\"Bearer\",\"expires_in\":{expiresIn},\"refresh_token\":\"R-{access}\"}}");

        [Fact]
        public async Task LogsInWithThePasswordGrantAndSendsTheBearerToken()
        {
            // Only a password grant with the expected user name and password gets a token; any
            // other request gets an empty JSON object, so a wrong form body would leave no token
            // to save.
            server.Respond = (path, body) => path == "/connect/token" && body.Contains("grant_type=password") && body.Contains("username=ann") && body.Contains("password=pw")
                ? TokenAnswer("A1", 3600) : (200, "{}");

            await manager.LoginAsync("ann", "pw");
            // The delegating handler takes its token from the manager, and the server records the
            // header it sends as the last request.
            var client = new HttpClient(new IdentityTokenDelegatingHandler(configuration, new HttpClient(), manager));
            await client.GetAsync(server.BaseUrl + "/api/CommunicatorService/v1/ServicePath/1");

            Assert.True(manager.IsAuthTokenTokenValid());
            Assert.Equal("A1", store.Saved.AccessToken);
            Assert.Equal("Bearer A1", server.Requests.Last().Authorization);
        }

        [Fact]
        public async Task ExpiredTokenIsRenewedWithItsRefreshToken()
        {
            // The first login returns A1 lasting 10 seconds, which the test expects the manager to
            // treat as invalid; a refresh carrying R-A1 then returns A2.
            server.Respond = (path, body) => body.Contains("grant_type=refresh_token&refresh_token=R-A1") ? TokenAnswer("A2", 3600) : TokenAnswer("A1", 10);

            await manager.LoginAsync("ann", "pw");

            // The short-lived token reports invalid, yet GetAccessToken is expected to renew it
            // with its refresh token and save the new one.
            Assert.False(manager.IsAuthTokenTokenValid());
            Assert.Equal("A2", manager.GetAccessToken());
            Assert.Equal("A2", store.Saved.AccessToken);
        }

        [Fact]
        public async Task RefusedRefreshForgetsTheToken()
        {
            // Every refresh is refused with 400, so the 10-second token cannot be renewed; the
            // manager and the store must both end up with no token.
            server.Respond = (path, body) => body.Contains("grant_type=refresh_token") ? (400, "{\"error\":\"invalid_grant\"}") : TokenAnswer("A1", 10);

            await manager.LoginAsync("ann", "pw");

            Assert.Null(manager.GetAccessToken());
            Assert.Null(store.Saved);
        }

        [Fact]
        public async Task WrongPasswordThrowsAuthenticationException()
        {
            // The error_description of the 400 reply is expected to become the exception message.
            server.Respond = (path, body) => (400, "{\"error\":\"invalid_grant\",\"error_description\":\"Wrong user name or password\"}");

            var e = await Assert.ThrowsAsync<AuthenticationException>(() => manager.LoginAsync("ann", "nope"));
            Assert.Equal("Wrong user name or password", e.Message);
        }

        [Fact]
        public void TakesTheStoredTokenWhenItHasNone()
        {
            // A token valid for an hour, placed in the store, must be returned without any request
            // reaching the server.
            store.Saved = new Token { AccessToken = "S1", RefreshToken = "R-S1", ExpiresUtc = DateTime.UtcNow.AddHours(1) };

            Assert.Equal("S1", manager.GetAccessToken());
            Assert.Empty(server.Requests);
        }

        [Fact]
        public async Task ReadsTheUserClaims()
        {
            // The userinfo reply holds one single-valued and one array-valued claim; each array
            // element is expected as its own claim, in order.
            server.Respond = (path, body) => path == "/connect/userinfo" ? (200, "{\"sub\":\"17\",\"role\":[\"agent\",\"admin\"]}") : (401, "{}");

            var claims = await new UserClaimClient(new HttpClient(), configuration).GetUserClaimsAsync("A1");

            Assert.Equal(new[] { "sub=17", "role=agent", "role=admin" }, claims.Select(c => c.Type + "=" + c.Value));
            Assert.Equal("Bearer A1", server.Requests.Single().Authorization);
        }

        [Fact]
        public void SavesReadsAndDeletesCredentials()
        {
            var credentials = new ManageCredentials(configuration);
            // The folder the finally block removes, even when an assertion fails: application data
            // plus this run's namespace.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), configuration["DefaultNamespace"]);
            try
            {
                credentials.SaveCredentials("Communicator", "ann", "pw");
                // A second ManageCredentials instance reads the password, so the value must come
                // from storage rather than from the first instance.
                Assert.Equal("pw", new ManageCredentials(configuration).GetCredentials("Communicator").Password);

                credentials.DeleteCredentials("Communicator");
                Assert.Null(credentials.GetCredentials("Communicator"));
            }
            finally
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Keeps the last saved token in memory; Save copies the three fields into a new Token, so
        /// later changes to the manager's token do not alter what the test reads back.
        /// </summary>
        private class MemoryStore : ICredentialStore
        {
            public IToken Saved;
            public void Save(IToken token) => Saved = new Token { AccessToken = token.AccessToken, RefreshToken = token.RefreshToken, ExpiresUtc = token.ExpiresUtc };
            public IToken Load() => Saved;
            public void Clear() => Saved = null;
        }
    }
}
