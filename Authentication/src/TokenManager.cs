/*
 * Keeps one injected IToken up to date, with all changes made under one lock. The stored token is
 * loaded lazily on the first validity check or token request, and only when nothing has been set
 * yet. Each successful login or refresh is copied into the same IToken object and saved. A refused
 * refresh, or a logout, empties it and clears the store. GetAccessToken refreshes synchronously,
 * so its callers block, with the lock held, while the refresh request runs.
 */
using System;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading.Tasks;

namespace Authentication
{
    /// <summary>
    /// Holds the user's token, takes the stored one when it has none, renews it when it expires and
    /// stores every new one.
    /// </summary>
    public class TokenManager : ITokenManager
    {
        private readonly object sync = new object();
        private readonly IToken token;
        private readonly ILoginClient loginClient;
        private readonly ICredentialStore credentialStore;
        /// <summary>
        /// Set once the store has been consulted or a token kept, so the store is never read over a
        /// newer token.
        /// </summary>
        private bool storeRead;

        public TokenManager(IToken token, ILoginClient loginClient, ICredentialStore credentialStore)
        {
            this.token = token;
            this.loginClient = loginClient;
            this.credentialStore = credentialStore;
        }

        public async Task LoginAsync(string userName, string password)
        {
            // The server call runs outside the lock, and only copying and saving the result is
            // locked, so a refusal throws before anything changes.
            IToken received = await loginClient.LoginAsync(userName, password).ConfigureAwait(false);
            lock (sync)
                Keep(received);
        }

        public bool IsAuthTokenTokenValid()
        {
            lock (sync)
            {
                ReadStoreOnce();
                return token.IsValid(DateTime.UtcNow);
            }
        }

        public string GetAccessToken()
        {
            lock (sync)
            {
                ReadStoreOnce();
                if (token.IsValid(DateTime.UtcNow))
                    return token.AccessToken;
                // With no refresh token, for example before any login, the result is null and no
                // server call is made.
                if (string.IsNullOrEmpty(token.RefreshToken))
                    return null;
                try
                {
                    Keep(loginClient.RefreshAsync(token.RefreshToken).GetAwaiter().GetResult());
                    return token.AccessToken;
                }
                catch (AuthenticationException)
                {
                    // A refusal means the refresh token is no longer accepted, so it is dropped
                    // and the store cleared. An unreachable server instead keeps the token for a
                    // later try.
                    Forget();
                }
                catch (HttpRequestException)
                {
                }
                return null;
            }
        }

        public void Logout()
        {
            lock (sync)
                Forget();
        }

        private void ReadStoreOnce()
        {
            if (storeRead)
                return;
            storeRead = true;
            IToken stored = credentialStore.Load();
            // The stored token is taken only when the held one is empty, so a token injected with
            // values wins over the store.
            if (stored != null && string.IsNullOrEmpty(token.AccessToken) && string.IsNullOrEmpty(token.RefreshToken))
                Copy(stored);
        }

        private void Keep(IToken received)
        {
            storeRead = true;
            Copy(received);
            credentialStore.Save(token);
        }

        private void Forget()
        {
            Copy(new Token());
            credentialStore.Clear();
        }

        /// <summary>
        /// Copies field by field because the token field is readonly: the same IToken object is
        /// changed in place.
        /// </summary>
        private void Copy(IToken source)
        {
            token.AccessToken = source.AccessToken;
            token.RefreshToken = source.RefreshToken;
            token.ExpiresUtc = source.ExpiresUtc;
        }
    }
}
