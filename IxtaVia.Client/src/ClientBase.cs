/*
 * Keeps the username, password, token, timeout and target server of a client, and builds from them
 * one HttpClient that every request of the client goes through. The HttpClient getter creates that
 * client only on first access, copying Timeout, ConnectedServer and the current authentication
 * into it. Those values must therefore be set before the first request, and later changes to them
 * do not reach a client already built. A token, when present, wins over username and password, and
 * GetCredential turns the Authorization header back into a NetworkCredential.
 */
using Authentication;
using Communicator.Services.DTO;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace IxtaVia.Client
{
    /// <summary>
    /// Base implementation of the client functionality
    /// </summary>
    public class ClientBase : Interfaces.IClientBase
    {
        /// <summary>
        /// Client for communication with the server
        /// </summary>
        private HttpClient _httpClient;

        /// <summary>
        /// Username
        /// </summary>
        private string _user;
        /// <summary>
        /// Password
        /// </summary>
        private string _password;
        /// <summary>
        /// Timeout in milliseconds
        /// </summary>
        private int _timeout;

        /// <summary>
        /// Used to save latest stored authentication details for later possibility to re-authenticate client ourselves when timeout reached (server restarted etc), in order to easier provide functionality when user unknown to application for instance
        /// </summary>
        public ICredentialStore CredentialStore { get; set; }

        /// <summary>
        /// Server used when connect is performed
        /// </summary>
        public Server ConnectedServer { get; set; }

        /// <summary>
        /// HttpClient used to communicate with the website, to offer it for configuration changes in extending classes
        /// </summary>
        public HttpClient HttpClient
        {
            get
            {
                // A client handed in through the constructor or the setter is used as it is, with
                // whatever headers it has; only a null field makes the getter build one.
                if (_httpClient == null)
                {
                    _httpClient = CreateHttpClient();
                    // Recomputes the header from the values current at this moment, so a Token or
                    // credentials set after construction but before first access are included.
                    _httpClient.DefaultRequestHeaders.Authorization = GetAuthenticationHeaderValue();
                }
                return _httpClient;
            }
            set { _httpClient = value; }
        }

        /// <summary>
        /// Service address when integrator override need to send to api services that support multiple environments
        /// </summary>
        public virtual string ServiceAddress { get; set; }

        /// <summary>
        /// .ctor
        /// </summary>
        public ClientBase()
        {

        }

        /// <summary>
        /// .ctor
        /// </summary>
        /// <param name="httpClient">Optional if client have unique needs</param>
        public ClientBase(HttpClient httpClient)
        {
            // A null argument leaves the field null, and the getter then builds a configured
            // client on first use.
            HttpClient = httpClient;
        }

        /// <summary>
        /// User used when communicating with the services
        /// </summary>
        public string User
        {
            get
            {
                return _user;
            }
            set
            {
                _user = value;
            }
        }

        /// <summary>
        /// Password used when communicating with the services
        /// </summary>
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
            }
        }

        /// <summary>
        /// Milliseconds, read only when the HttpClient is built; it must be positive by then, since
        /// HttpClient rejects a zero timeout and the default constructor leaves it at zero.
        /// </summary>
        public int Timeout { get => _timeout; set => _timeout=value; }

        private void SetHttpClientHeaderAuthorization()
        {
            _httpClient.DefaultRequestHeaders.Authorization = GetAuthenticationHeaderValue();
        }

        private AuthenticationHeaderValue GetAuthenticationHeaderValue()
        {
            // A token that is not null or whitespace gives a Bearer header. Otherwise user and
            // password are joined as "user:password", encoded in ISO-8859-1 and then base64, so
            // "ann" and "pw" become "Basic YW5uOnB3". Null values join as empty strings, so with
            // no credentials the encoded text is ":".
            if (!String.IsNullOrWhiteSpace(Token))
            {
                return new AuthenticationHeaderValue("Bearer", Token);
            }
            else
            {
                return new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(User + ":" + Password)));
            }
        }

        /// <summary>
        /// Gets the NetworkCredential containing information about what was used in the http client to authenticate requests
        /// </summary>
        /// <returns>Network credentials supplied to this object</returns>
        public NetworkCredential GetCredential()
        {
            // Reading the property may build the HttpClient; the header must be present, as it is
            // on every client this class builds.
            var authenticationHeader = HttpClient.DefaultRequestHeaders.Authorization;

            if (authenticationHeader.Scheme.Equals("Basic", StringComparison.OrdinalIgnoreCase))
            {
                string parameter = authenticationHeader.Parameter;
                byte[] data = System.Convert.FromBase64String(parameter);
                string usernamePasswordStr = Encoding.GetEncoding("ISO-8859-1").GetString(data);

                // Splits only at the first colon, so "ann:a:b" yields user "ann" and password
                // "a:b"; a user name therefore cannot contain a colon.
                string[] unpwData = usernamePasswordStr.Split(new[] { ':' }, 2);
                var user = unpwData[0];
                var pw = unpwData[1];

                return new NetworkCredential(user, pw, String.Empty);
            }
            else if (authenticationHeader.Scheme.Equals("Bearer", StringComparison.OrdinalIgnoreCase))
            {
                // A bearer token has no password, so it is carried in the user name behind the
                // "<Bearer>|" marker and both other parts are empty.
                return new NetworkCredential("<Bearer>|" + authenticationHeader.Parameter, String.Empty, String.Empty);
            }

            return null;
        }

        /// <summary>
        /// Access token
        /// </summary>
        public virtual string Token { get; set; }

        /// <summary>
        /// Refresh Access token
        /// </summary>
        public virtual string RefreshToken { get; set; }

        /// <summary>
        /// WholeseLer business block
        /// </summary>
        public int WLOperatorID { get; set; }

        /// <summary>
        /// Set user and password
        /// </summary>
        /// <param name="user">User name</param>
        /// <param name="password">Password</param>
        public virtual void SetCredentials(string user, string password)
        {
            // Only stores the values; the header of an HttpClient already built keeps the old
            // credentials.
            _user = user;
            _password = password;
        }

        /// <summary>
        /// Set token
        /// </summary>
        /// <param name="token">Token</param>
        public virtual void SetToken(string token)
        {
            Token = token;
        }

        /// <summary>
        /// Used when user credentials are not known at this moment
        /// </summary>
        /// <returns></returns>
        public virtual Communicator.Services.DTO.User Login(string user, string password, string token, string refreshToken)
        {
            // Stores the values locally and returns the tokens; no request is sent to the server.
            _user = user;
            _password = password;
            Token = token;
            RefreshToken = refreshToken;

            return new User { AuthToken = token, RefreshToken = refreshToken };
        }


        private HttpClient CreateHttpClient()
        {
            HttpClient ClientSideClient;
            HttpClientHandler handler = new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            };
            // Passing false keeps the handler alive when the HttpClient is disposed.
            ClientSideClient = new HttpClient(handler, false) { Timeout = TimeSpan.FromMilliseconds(Timeout) };

            if (!string.IsNullOrWhiteSpace(ConnectedServer?.BaseAddress))
            {
                // Only an http:// or https:// prefix sets BaseAddress; ws/wss leave it unset.
                if (ConnectedServer.Prefix == "http://" || ConnectedServer.Prefix == "https://")
                {
                    ClientSideClient.BaseAddress = new Uri(ConnectedServer.Prefix + ConnectedServer.BaseAddress);
                }
            }
            ClientSideClient.DefaultRequestHeaders.Accept.Add(
                new MediaTypeWithQualityHeaderValue("application/json"));
            ClientSideClient.DefaultRequestHeaders.Authorization = GetAuthenticationHeaderValue();

            return ClientSideClient;
        }
    }
}
