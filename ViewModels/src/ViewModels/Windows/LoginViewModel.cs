/*
 * Log-in window: asks the identity server for a token (Authentication), connects the back-end
 * services with it and logs in there; remembers the user and password in the credential store
 * when asked to.
 */
using System;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading.Tasks;
using Authentication;
using CredentialManager;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Helpers;
using Models;
using ViewModels.Globals;
using ViewModels.Messages;

namespace ViewModels
{
    public class LoginViewModel : ViewModelBase
    {
        /// <summary>
        /// This key is used to read, save and delete the remembered log-in in LoadData,
        /// TryAutoLogin, SaveLoginInfo and Forget.
        /// </summary>
        public const string CredentialTarget = "Communicator.Login";

        private readonly ITokenManager tokenManager;
        private readonly IManageCredentials credentials;
        private string _userName;
        private string _password;
        private bool _rememberPassword;
        private bool _autologin;
        private string _errorMessage;

        public LoginViewModel(IGlobalProperty globalProperty, ITokenManager tokenManager, IManageCredentials credentials)
        {
            GlobalProperty = globalProperty;
            this.tokenManager = tokenManager;
            this.credentials = credentials;
            // An auto-login message only sets the flag. A logout message calls Forget only when it
            // asks for the user's information to be removed.
            Messenger.Default.Register<LoginAutoLoginMessage>(this, m => Autologin = m.AutoLogin);
            Messenger.Default.Register<MainLogoutMessage>(this, m => { if (m.RemoveUserInformation) Forget(); });
        }

        public IGlobalProperty GlobalProperty { get; }

        public string UserName { get => _userName; set => Set(ref _userName, value); }
        public string Password { get => _password; set => Set(ref _password, value); }
        public bool RememberPassword { get => _rememberPassword; set => Set(ref _rememberPassword, value); }
        /// <summary>Log in with the stored token or password as soon as the window opens.</summary>
        public bool Autologin { get => _autologin; set => Set(ref _autologin, value); }
        public string ErrorMessage { get => _errorMessage; set => Set(ref _errorMessage, value); }

        /// <summary>
        /// When GetPassword is set and returns a value, that value is used instead of Password for
        /// a manual log-in.
        /// </summary>
        public Func<string> GetPassword { get; set; }
        /// <summary>
        /// ConnectAsync invokes this inside Task.Run, so it runs on a worker thread and not on the
        /// caller's thread.
        /// </summary>
        public Action CloseLoginWindowOnSucces { get; set; }
        public Action CloseLoginWindow { get; set; }

        /// <summary>Fills in the remembered user (and password, when it was stored).</summary>
        public void LoadData()
        {
            ErrorMessage = null;
            var stored = credentials.GetCredentials(CredentialTarget);
            // With nothing stored, the last user name kept in GlobalProperty is shown and the
            // password is left empty. The box to remember the password is ticked only when stored
            // credentials exist.
            UserName = stored?.UserName ?? GlobalProperty.Username;
            Password = stored?.Password;
            RememberPassword = stored != null;
        }

        /// <summary>
        /// If GetPassword is unset or returns null, the bound Password is used instead.
        /// </summary>
        public Task<LoginResult> Login() => Login(GetPassword?.Invoke() ?? Password);

        private async Task<LoginResult> Login(string password)
        {
            // A blank user name or an empty password fails here, before any network call. A
            // password made only of spaces is not empty, so it goes on to the identity server.
            if (string.IsNullOrWhiteSpace(UserName) || string.IsNullOrEmpty(password))
                return Fail(LoginResult.WrongLoginInfo);
            try
            {
                // Only the token request gets the trimmed user name; UserName itself stays
                // untrimmed and is saved that way. Exceptions other than the two caught below
                // leave the returned task faulted.
                await tokenManager.LoginAsync(UserName.Trim(), password).ConfigureAwait(false);
            }
            catch (AuthenticationException)
            {
                return Fail(LoginResult.WrongLoginInfo);
            }
            catch (HttpRequestException ex)
            {
                Logger.LogError(ex, "Login()");
                return Fail(LoginResult.NoConnectionToServer);
            }
            // The password that actually worked is stored back, so SaveLoginInfo remembers it even
            // when it came from GetPassword. Saving happens before ConnectAsync, so the
            // credentials are kept even if the back end then refuses the connection.
            Password = password;
            SaveLoginInfo();
            return await ConnectAsync().ConfigureAwait(false);
        }

        /// <summary>Logs in with the stored token, else with the stored password; false when neither works.</summary>
        public async Task<bool> TryAutoLogin()
        {
            // The existing token is tried first. If ConnectAsync fails, it sets ErrorMessage, and
            // the stored password is tried next.
            if (tokenManager.GetAccessToken() != null && await ConnectAsync().ConfigureAwait(false) == LoginResult.Success)
                return true;
            var stored = credentials.GetCredentials(CredentialTarget);
            if (stored == null)
                return false;
            UserName = stored.UserName;
            // This is set so that SaveLoginInfo, called from Login, keeps the stored credentials
            // instead of deleting them.
            RememberPassword = true;
            return await Login(stored.Password).ConfigureAwait(false) == LoginResult.Success;
        }

        /// <summary>Keeps the user name, and the password only when it is to be remembered.</summary>
        public void SaveLoginInfo()
        {
            GlobalProperty.Username = UserName;
            // There are three cases. If remembering is on and both user name and password are
            // filled in, the credentials are saved. If remembering is on but either one is empty,
            // the store is left as it was. If remembering is off, the stored credentials are
            // deleted.
            if (RememberPassword && !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password))
                credentials.SaveCredentials(CredentialTarget, UserName, Password);
            else if (!RememberPassword)
                credentials.DeleteCredentials(CredentialTarget);
        }

        /// <summary>Logging out with the user's information removed drops the token and the remembered log-in.</summary>
        public void Forget()
        {
            tokenManager.Logout();
            credentials.DeleteCredentials(CredentialTarget);
            UserName = Password = null;
            RememberPassword = false;
        }

        private Task<LoginResult> ConnectAsync()
        {
            // The handler calls are synchronous, so they run on a worker thread. ErrorMessage and
            // GlobalProperty.Employee are therefore set from that thread.
            return Task.Run(() =>
            {
                var handler = GlobalProperty.CurrentContext.CommunicatorHandler;
                try
                {
                    string token = tokenManager.GetAccessToken();
                    if (token == null)
                        return Fail(LoginResult.WrongLoginInfo);
                    // With no current company, a null company ID is passed.
                    if (!handler.CreateServices(token, GlobalProperty.CurrentCompany?.Id))
                        return Fail(LoginResult.NoConnectionToServer);
                    var employee = handler.Login();
                    // A null employee means the server accepted the token but refused the user,
                    // which is reported as NoAccess.
                    if (employee == null)
                        return Fail(LoginResult.NoAccess);
                    GlobalProperty.Employee = employee;
                    ErrorMessage = null;
                    handler.LoggedIn = true;
                }
                catch (Exception ex)
                {
                    // Any exception in these steps is reported as a lost connection. The success
                    // callback below sits outside the try, so an exception thrown there faults the
                    // task instead.
                    Logger.LogError(ex, "ConnectAsync()");
                    return Fail(LoginResult.NoConnectionToServer);
                }
                CloseLoginWindowOnSucces?.Invoke();
                return LoginResult.Success;
            });
        }

        private LoginResult Fail(LoginResult result)
        {
            // Any result other than WrongLoginInfo and NoAccess gets the connection text. The
            // method returns its argument, so callers can write "return Fail(x)".
            ErrorMessage = StaticTranslations.Instance.Translate(result switch
            {
                LoginResult.WrongLoginInfo => "Wrong username or password",
                LoginResult.NoAccess => "The user has no access",
                _ => "No connection to the server",
            });
            return result;
        }
    }
}
