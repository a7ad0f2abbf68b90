/*
 * Runs one contact import on demand: ImportGoogleContacts logs in through LogInAsync, reads every
 * connection with ReadConnectionsAsync and mirrors them into a contact group with SaveContacts. A
 * progress window is shown around the save and a message box for the outcome. LogInAsync races
 * three waits: a browser redirect to a loopback TcpListener, a GoogleAuthenticationResponseMessage
 * from the window, and a timeout. Only the redirect leads on. One HttpClient carries the token
 * exchange and every People API call, and settings are looked up in the IoC container each time
 * they are needed. Any exception ends the import with an error message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Communicator.Services.DTO;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Helpers;
using Microsoft.Extensions.Configuration;
using Models;
using Newtonsoft.Json.Linq;
using ViewModels.Messages;
using ContactPhone = Models.ContactPhone;

namespace ViewModels.Handlers
{
    /// <summary>
    /// Imports the user's Google contacts into the group "Google Contacts". The Google log-in runs in
    /// the GoogleLogin window (OAuth for desktop programs, PKCE): Google sends the code to a one-time
    /// listener on 127.0.0.1, which trades it for a token and answers with a "Success" page naming the
    /// account, which closes the window; a closed window ends the wait. The
    /// contacts are read through the People API. Addresses and the OAuth client are settings
    /// (IConfiguration: GoogleClientID, GoogleClientSecret, GoogleAuthURL, GoogleTokenURL, GooglePeopleURL).
    /// </summary>
    public class GoogleHandler : IGoogleHandler
    {
        /// <summary>
        /// Compared case-insensitively with existing groups' GroupKey, so later imports update the
        /// same group instead of creating another.
        /// </summary>
        private const string GroupKey = "google_contacts";
        /// <summary>
        /// How long LogInAsync waits for the redirect before returning null.
        /// </summary>
        private static readonly TimeSpan LoginTimeout = TimeSpan.FromMinutes(5);
        private readonly IContextCenter _context;
        /// <summary>
        /// Disposed by this handler's Dispose.
        /// </summary>
        private readonly HttpClient _client;

        public GoogleHandler(IContextCenter context, HttpClient client)
        {
            _context = context;
            _client = client;
        }

        private static string Setting(string name, string fallback = null)
        {
            // Without a registered IConfiguration every setting is null; an empty value also falls
            // back, so GoogleClientID becomes "" rather than null in the URL and form.
            var value = SimpleIoc.Default.IsRegistered<IConfiguration>() ? SimpleIoc.Default.GetInstance<IConfiguration>()[name] : null;
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        public void Start()
        {
            // Nothing runs in the background: each import logs in and reads the contacts when asked.
        }

        public async Task ImportGoogleContacts()
        {
            try
            {
                // A null token means the log-in was closed, timed out or failed; the import then
                // ends with no message.
                var token = await LogInAsync();
                if (token == null) return;
                var people = await ReadConnectionsAsync(token);
                // Open and Close are paired through finally, so the progress window closes even
                // when SaveContacts throws; that error then reaches the outer catch.
                Messenger.Default.Send(new ImportProcessWindowMessage("Open", people.Count));
                try
                {
                    SaveContacts(people);
                }
                finally
                {
                    Messenger.Default.Send(new ImportProcessWindowMessage("Close", people.Count));
                }
                MessageHandler.ShowInformationMessage(_context.GlobalProperty.Title, "Importing completed");
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, nameof(ImportGoogleContacts));
                MessageHandler.ShowErrorMessage(_context.GlobalProperty.Title, "Importing failed");
            }
        }

        /// <summary>Opens the log-in window and waits for Google's answer; the access token, or null when the log-in failed, timed out or its window was closed.</summary>
        private async Task<string> LogInAsync()
        {
            // Port 0 lets the operating system pick a free port, which is read back for the
            // redirect URI.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            var closed = new TaskCompletionSource<bool>();
            // Registered before the window is opened, so a close message cannot slip by;
            // TrySetResult ignores repeats, and the finally unregisters.
            Messenger.Default.Register<GoogleAuthenticationResponseMessage>(this, _ => closed.TrySetResult(true));
            listener.Start();
            try
            {
                var redirect = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
                // The verifier is 32 random bytes in unpadded base64url (43 characters). The
                // challenge is the base64url SHA-256 of its ASCII text, and the verifier itself
                // goes only into the token request. The state is 16 random bytes that the redirect
                // must echo.
                var verifier = Base64Url(RandomBytes(32));
                var state = Base64Url(RandomBytes(16));
                string challenge;
                using (var sha = SHA256.Create()) challenge = Base64Url(sha.ComputeHash(Encoding.ASCII.GetBytes(verifier)));
                // Verifier and state are base64url, so they need no escaping; scope, client ID and
                // redirect URI are escaped.
                var url = Setting("GoogleAuthURL")
                    + "?response_type=code&scope=" + Uri.EscapeDataString("openid email https://www.googleapis.com/auth/contacts.readonly")
                    + "&client_id=" + Uri.EscapeDataString(Setting("GoogleClientID", ""))
                    + "&redirect_uri=" + Uri.EscapeDataString(redirect)
                    + "&state=" + state + "&code_challenge=" + challenge + "&code_challenge_method=S256";
                Messenger.Default.Send(new OpenGoogleLoginWindowMessage(url));

                var accept = listener.AcceptTcpClientAsync();
                // Whichever task finishes first decides; a closed window or the timeout returns
                // null at once, and the finally stops the listener.
                if (await Task.WhenAny(accept, closed.Task, Task.Delay(LoginTimeout)) != accept) return null;
                using (var connection = accept.Result)
                using (var stream = connection.GetStream())
                {
                    // Only the request line is read; headers are ignored. A connection that closes
                    // at once gives an empty line, hence no query values and the failure page.
                    var requestLine = new StreamReader(stream, Encoding.ASCII).ReadLine() ?? "";
                    var query = ParseQuery(requestLine);
                    string token = null, email = null;
                    // The code is redeemed only if the echoed state equals the one sent and a code
                    // is present; otherwise the token stays null.
                    if (query.TryGetValue("state", out var returned) && returned == state && query.TryGetValue("code", out var code))
                        (token, email) = await RedeemCodeAsync(code, verifier, redirect);
                    var page = token != null ? $"<html><head><title>Success</title></head><body>Success: {WebUtility.HtmlEncode(email)}</body></html>" : "<html><body>Login failed</body></html>";
                    var body = Encoding.UTF8.GetBytes(page);
                    // Content-Length is the UTF-8 byte count of the page, not its character count,
                    // and Connection: close says no further request follows on this socket.
                    var head = Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n");
                    await stream.WriteAsync(head, 0, head.Length);
                    await stream.WriteAsync(body, 0, body.Length);
                    return token;
                }
            }
            finally
            {
                listener.Stop();
                Messenger.Default.Unregister<GoogleAuthenticationResponseMessage>(this);
            }
        }

        /// <summary>The query values of an HTTP request line ("GET /?a=b&amp;c=d HTTP/1.1").</summary>
        public static Dictionary<string, string> ParseQuery(string requestLine)
        {
            // Example: "GET /?state=a%2Bb&code=4/x+y HTTP/1.1" gives state "a+b" and code "4/x y":
            // pairs split on the first '=', '+' becomes a space before unescaping, and pairs
            // without '=' are dropped. On a duplicate key the first value wins; an empty line
            // gives an empty dictionary.
            var target = requestLine.Split(' ').Skip(1).FirstOrDefault() ?? "";
            var index = target.IndexOf('?');
            return (index < 0 ? "" : target.Substring(index + 1)).Split('&')
                .Select(p => p.Split(new[] { '=' }, 2))
                .Where(p => p.Length == 2)
                .GroupBy(p => Uri.UnescapeDataString(p[0]))
                .ToDictionary(g => g.Key, g => Uri.UnescapeDataString(g.First()[1].Replace('+', ' ')));
        }

        private async Task<(string Token, string Email)> RedeemCodeAsync(string code, string verifier, string redirect)
        {
            // The redirect URI repeats the one sent in the authorization URL, and the verifier is
            // the plain value whose hash went out as the challenge.
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["code"] = code, ["code_verifier"] = verifier, ["redirect_uri"] = redirect, ["grant_type"] = "authorization_code",
                ["client_id"] = Setting("GoogleClientID", ""), ["client_secret"] = Setting("GoogleClientSecret", "")
            });
            var response = await _client.PostAsync(Setting("GoogleTokenURL"), form);
            // A rejected exchange yields (null, null), which LogInAsync treats as a failed log-in.
            if (!response.IsSuccessStatusCode) return (null, null);
            var token = (string)JObject.Parse(await response.Content.ReadAsStringAsync())["access_token"];
            // The new token is used at once to fetch the account's first e-mail for the Success
            // page; a failing call throws out of LogInAsync before any page is written.
            var me = await GetAsync(token, "/v1/people/me?personFields=emailAddresses");
            return (token, (string)me["emailAddresses"]?.FirstOrDefault()?["value"]);
        }

        private async Task<JObject> GetAsync(string token, string pathAndQuery)
        {
            // Trimming '/' from GooglePeopleURL lets the setting end with or without a slash.
            using (var request = new HttpRequestMessage(HttpMethod.Get, Setting("GooglePeopleURL").TrimEnd('/') + pathAndQuery))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var response = await _client.SendAsync(request);
                // A non-success status throws, which ends the import through the catch in
                // ImportGoogleContacts.
                response.EnsureSuccessStatusCode();
                return JObject.Parse(await response.Content.ReadAsStringAsync());
            }
        }

        /// <summary>Every contact of the account, page by page.</summary>
        private async Task<List<JToken>> ReadConnectionsAsync(string token)
        {
            var people = new List<JToken>();
            string pageToken = null;
            do
            {
                // Pages are requested at up to 1000 contacts each, and nextPageToken is passed
                // back until a response has none; for example 2500 contacts take three requests.
                var page = await GetAsync(token, "/v1/people/me/connections?personFields=names,emailAddresses,phoneNumbers,organizations&pageSize=1000"
                    + (pageToken == null ? "" : "&pageToken=" + Uri.EscapeDataString(pageToken)));
                // A page without connections adds nothing.
                people.AddRange(page["connections"] ?? new JArray());
                pageToken = (string)page["nextPageToken"];
            } while (!string.IsNullOrEmpty(pageToken));
            return people;
        }

        /// <summary>Brings the group in line with the Google contacts (new ones added, gone ones removed) and saves it.</summary>
        private void SaveContacts(List<JToken> people)
        {
            var dataContext = _context.DataContext;
            var employee = _context.GlobalProperty.Employee;
            var handler = _context.CommunicatorHandler;
            // An existing group is reused by key; otherwise a new, unsaved group is built for the
            // employee's company.
            var group = dataContext.Groups.OfType<ContactGroupNode>().FirstOrDefault(g => string.Equals(g.DTO?.GroupKey, GroupKey, StringComparison.InvariantCultureIgnoreCase))
                ?? new ContactGroupNode(new ContactGroup { GroupName = "Google Contacts", GroupKey = GroupKey, CompanyID = employee.CompanyID, EmployeeID = employee.ID }, dataContext);

            var names = new List<string>();
            var removed = new List<BaseSaveDTO>();
            foreach (var person in people)
            {
                // Only the first name and organization count. People without a display name or a
                // usable number are skipped, so a contact of theirs counts as gone below and is
                // removed.
                var name = (string)person["names"]?.FirstOrDefault()?["displayName"];
                var company = (string)person["organizations"]?.FirstOrDefault()?["name"];
                if (string.IsNullOrWhiteSpace(name)) continue;
                // Example: name "Ann" with organization "North" becomes "Ann, North"; this
                // combined string is what matches existing contacts.
                name += string.IsNullOrWhiteSpace(company) ? "" : ", " + company;
                var email = ((string)person["emailAddresses"]?.FirstOrDefault()?["value"])?.Trim();
                // CleanNumber turns '+' into 00, keeps digits and drops a leading 0045, so "+45 12
                // 34" and "1234" both become "1234" and count once; a repeated number keeps its
                // first entry's mobile flag.
                var numbers = (person["phoneNumbers"] ?? new JArray())
                    .Select(p => (Number: Contracts.Handlers.ImportFromFileHandler.CleanNumber((string)p["value"] ?? ""), Mobile: (string)p["type"] == "mobile"))
                    .Where(p => p.Number.Length > 0).GroupBy(p => p.Number).Select(g => g.First()).ToList();
                if (numbers.Count == 0) continue;

                // Matched case-insensitively by combined name, so two people with the same
                // combined name share one contact, whose phones end up being those of the later
                // one.
                var contact = group.AllMembers.OfType<ContactElement>().FirstOrDefault(c => c.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
                if (contact == null)
                {
                    contact = new ContactElement(new Contact { ContactName = name, CompanyID = employee.CompanyID }, dataContext);
                    group.AddContact(contact);
                }
                // Keeps the group DTO's contact list in step with the node's members without
                // adding the same DTO twice.
                if (!group.DTO.Contacts.Contains(contact.DTO)) group.DTO.Contacts.Add(contact.DTO);
                foreach (var (number, mobile) in numbers)
                {
                    // Phones are matched by exact cleaned extension. New ones are custom and take
                    // the mobile flag, while existing ones keep theirs; every phone of the person
                    // gets the first e-mail, which may be null.
                    var phone = contact.AllMembers.OfType<ContactPhone>().FirstOrDefault(p => p.Extension == number);
                    if (phone == null)
                    {
                        phone = new ContactPhone(new Communicator.Services.DTO.ContactPhone { Name = "", Extension = number, CompanyID = employee.CompanyID }, dataContext) { IsCustomPhone = true, IsMobile = mobile };
                        contact.AddPhone(phone);
                    }
                    phone.Email = email;
                }
                // Phones no longer among the person's numbers are removed locally and collected
                // for deletion; ToList lets the loop remove from the members it reads.
                foreach (var phone in contact.AllMembers.OfType<ContactPhone>().Where(p => numbers.All(n => n.Number != p.Extension)).ToList())
                {
                    contact.RemovePhone(phone);
                    removed.Add(phone.DTO);
                }
                names.Add(name);
            }

            // Contacts whose name was not kept in this import are removed from the node and the
            // DTO and collected for deletion.
            foreach (var contact in group.AllMembers.OfType<ContactElement>().Where(c => !names.Contains(c.Name)).ToList())
            {
                group.RemoveContact(contact);
                group.DTO.Contacts.Remove(contact.DTO);
                removed.Add(contact.DTO);
            }
            // Deletions go in one batch before the save; a save that returns anything but a
            // ContactGroup throws, which ImportGoogleContacts reports as a failed import.
            if (removed.Any()) handler.RemoveDTO(removed);
            if (!(handler.SaveDTO(group.DTO) is ContactGroup)) throw new InvalidOperationException("The Google contacts group was not saved");
            handler.RefreshCustomContacts();
        }

        private static byte[] RandomBytes(int count)
        {
            var bytes = new byte[count];
            // A cryptographic generator is used because the verifier and state must not be
            // predictable.
            using (var random = RandomNumberGenerator.Create()) random.GetBytes(bytes);
            return bytes;
        }

        /// <summary>
        /// Standard base64 made URL-safe: '+' becomes '-', '/' becomes '_' and the trailing '='
        /// padding is removed.
        /// </summary>
        private static string Base64Url(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        public void Dispose()
        {
            // The listener lives only during a log-in.
            _client.Dispose();
        }
    }
}
