/*
 * Configures the WPF application at startup: the constructor prepares the MvvmLight dispatcher
 * helper, fixes the UI culture to en-US and then fills the SimpleIoc container. RegisterIOC
 * gathers settings and runtime facts (application name, version, user agent, environment, operator
 * id, identity URL) into one in-memory IConfiguration. That configuration is registered and also
 * passed directly to the user claim client, the token delegating handler and the logger
 * configuration. HTTP access through the container goes via an HttpClient whose pipeline is the
 * IdentityTokenDelegatingHandler. When a debugger is attached, the environment, application name
 * and version all switch to development values, and unhandled dispatcher exceptions are logged and
 * swallowed.
 */
using System;
using System.Collections.Generic;
using System.Deployment.Application;
using System.Diagnostics;
using System.Globalization;
using System.Net.Http;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Authentication;
using Authentication.ClaimClient;
using Communicator.Configurations;
using Communicator.Infrastructure.Interfaces.Clients;
using Communicator.Properties;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Threading;
using Helpers;
using Microsoft.Extensions.Configuration;
using Models.Interfaces;
using Serilog;

namespace Communicator
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Static properties

        /// <summary>
        /// Is set true if user has made changes that cannot be reverted.
        /// Is read and set from CloseCommand and CloseTabCommand
        /// </summary>
        public static bool HasChanges = false;

        #endregion

        public App()
        {
            // Must run on the UI thread before anything uses DispatcherHelper; LoginWindow relies
            // on CheckBeginInvokeOnUI to close itself from view model callbacks, which needs the
            // dispatcher captured here.
            DispatcherHelper.Initialize();
            // Only the UI culture is forced; CurrentCulture, which governs number and date
            // formatting, stays as the system set it.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-us");
            // Registration happens in the constructor, so the container is filled before any
            // window or view model is resolved from it.
            RegisterIOC();
        }
        public void RegisterIOC()
        {
            #region Model
            SimpleIoc.Default.Register<IUserSettings>(() => new Impl.UserSettings());

            // Values are computed once here, so later changes to Settings.Default are not seen by
            // the configuration built below.
            var wlOperatorId = GetWLOperatorId();
            var identityURL = GetIdentityUrl();
            var logURL = Settings.Default.LogURL;
            var gatewayURL = Settings.Default.GatewayURL;
            var env = "production";
            // Under a debugger the Environment key becomes development, matching the debug name
            // and zero version produced by the helpers below.
            if (Debugger.IsAttached)
            {
                env = "development";
            }
            
            // Add your parameters here..
            KeyValuePair<string, string> item1 = new KeyValuePair<string, string>("Application", GetApplicationName());
            KeyValuePair<string, string> item2 = new KeyValuePair<string, string>("WLoperatorID", wlOperatorId.ToString());
            KeyValuePair<string, string> item3 = new KeyValuePair<string, string>("IdentityURL", identityURL);
            KeyValuePair<string, string> item4 = new KeyValuePair<string, string>("ClientSecret", "YOUR_CLIENT_SECRET");
            KeyValuePair<string, string> item5 = new KeyValuePair<string, string>("UserAgent", GetUserAgent());
            KeyValuePair<string, string> item6 = new KeyValuePair<string, string>("Version", GetRunningVersion().ToString());
            KeyValuePair<string, string> item7 = new KeyValuePair<string, string>("Environment", env);
            KeyValuePair<string, string> item8 = new KeyValuePair<string, string>("DefaultNamespace", "Communicator");
            KeyValuePair<string, string> item9 = new KeyValuePair<string, string>("LogURL", logURL);
            KeyValuePair<string, string> item10 = new KeyValuePair<string, string>("GatewayURL", gatewayURL);
            KeyValuePair<string, string> item11 = new KeyValuePair<string, string>("DiscoverURL", Settings.Default.DiscoverURL);
            KeyValuePair<string, string> item12 = new KeyValuePair<string, string>("GoogleClientID", Settings.Default.GoogleClientID);
            KeyValuePair<string, string> item13 = new KeyValuePair<string, string>("GoogleAuthURL", Settings.Default.GoogleAuthURL);
            KeyValuePair<string, string> item14 = new KeyValuePair<string, string>("GoogleTokenURL", Settings.Default.GoogleTokenURL);
            KeyValuePair<string, string> item15 = new KeyValuePair<string, string>("GooglePeopleURL", Settings.Default.GooglePeopleURL);

            // Each key appears once; AddInMemoryCollection lets a later pair with the same key
            // overwrite an earlier one, so adding a duplicate key would silently replace a value.
            List<KeyValuePair<string, string>> myConfiguration = new List<KeyValuePair<string, string>>
            {
                item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11, item12, item13, item14, item15
            };

            // Built once and captured by the factory closures below, so every consumer sees the
            // same instance whether resolved from the container or passed in directly.
            IConfigurationRoot configuration = new ConfigurationBuilder().AddInMemoryCollection(myConfiguration).Build();
            SimpleIoc.Default.Register<IConfiguration>(() => configuration);

            SimpleIoc.Default.Register<IToken, Token>();

            // Each claim client gets its own plain HttpClient, so claim requests do not pass
            // through IdentityTokenDelegatingHandler.
            SimpleIoc.Default.Register<IUserClaimClient>(() =>
            {
                var httpClientClaim = new HttpClient();
                return new UserClaimClient(httpClientClaim, configuration);
            });

            SimpleIoc.Default.Register<ITokenManager, TokenManager>();
            SimpleIoc.Default.Register<ILoginClient, LoginClient>();

            SimpleIoc.Default.Register<ICredentialStore, Impl.TokenStore>();
            SimpleIoc.Default.Register<CredentialManager.IManageCredentials, CredentialManager.ManageCredentials>();
            #endregion

            // The factory runs when the handler is first resolved, so ITokenManager only has to be
            // registered by that time, not before this line.
            SimpleIoc.Default.Register<IdentityTokenDelegatingHandler>(
                () =>
                {
                    var tokenManager = SimpleIoc.Default.GetInstance<ITokenManager>();
                    // This inner client is used by the handler itself and is separate from the
                    // outer client registered next; both use a four-minute timeout.
                    var httpClientPart = new HttpClient
                    {
                        Timeout = TimeSpan.FromMinutes(4)
                    };
                    return new IdentityTokenDelegatingHandler(configuration, httpClientPart, tokenManager);
                });

            // Registers HttpClient itself; any component that asks the container for an HttpClient
            // gets one whose requests pass through IdentityTokenDelegatingHandler.
            SimpleIoc.Default.Register(() =>
            {
                var idh = SimpleIoc.Default.GetInstance<IdentityTokenDelegatingHandler>();
                return new HttpClient(idh) { Timeout = TimeSpan.FromMinutes(4) };
            });

            // The logger configuration is created now, but ConfigureLogger only runs when ILogger
            // is first resolved.
            var loggerCofiguration = new TALDEREXLoggerConfiguration(configuration);
            SimpleIoc.Default.Register<ILogger>(() => loggerCofiguration.ConfigureLogger());

            SimpleIoc.Default.Register<IHubSpotClient, Infrastructure.Clients.HubSpotClient>();
            SimpleIoc.Default.Register<IResellerMobileClient, Infrastructure.Clients.ResellerMobileClient>();
        }


        /// <summary>
        /// Function to generate a valid user agent name
        /// </summary>
        /// <returns></returns>
        private static string GetUserAgent()
        {
            var gDefaultNamespace = GetApplicationName();
            // Example: a product name "My App (Beta)" becomes "My_App_Beta".
            return gDefaultNamespace.Replace(" ", "_").Replace("(", "").Replace(")", "").Trim();
        }

        private static string GetApplicationName()
        {
            string mFileDescription;
            var assembly = Assembly.GetEntryAssembly();
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            // Falls back to the process name when the entry assembly's version resource holds no
            // product name.
            if (fileVersionInfo == null || fileVersionInfo.ProductName == null)
                mFileDescription = Process.GetCurrentProcess().ProcessName;
            else
                mFileDescription = fileVersionInfo.ProductName;

            // Under a debugger the product name is ignored; a process named Communicator gives
            // Communicator_Debug.
            if (Debugger.IsAttached)
                mFileDescription = Process.GetCurrentProcess().ProcessName + "_Debug";

            return mFileDescription;
        }

        private static Version GetRunningVersion()
        {
            if (Debugger.IsAttached)
                return new Version(0, 0, 0, 0);
            else
            {
                // ClickOnce installs report the deployment version, which can differ from the
                // assembly version used otherwise.
                if (ApplicationDeployment.IsNetworkDeployed)
                {
                    return ApplicationDeployment.CurrentDeployment.CurrentVersion;
                }
                else
                {
                    return Assembly.GetExecutingAssembly().GetName().Version;
                }
            }
        }

        /// <summary>
        /// Last chance to handlw exceptions
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Logger.LogError(e.Exception);
            // Marking the exception handled keeps the application running instead of letting WPF
            // shut it down after the error.
            e.Handled = true;
        }

        /// <summary>
        /// Enable multi wl login like if the same model is avalible to branding in different companies.
        /// </summary>
        /// <returns></returns>
        private static int GetWLOperatorId()
        {
            try
            {
                // Any parse failure, whether null, empty, non-numeric or out of int range, falls
                // through to operator 1; "3" gives 3, "abc" gives 1.
                return int.Parse(Settings.Default.WLoperator);
            }
            catch (Exception)
            {
                return 1;
            }
        }


        private static string GetIdentityUrl()
        {
            string result = Settings.Default.IdentityUrl;
            // An unset setting or the unreplaced WLIDENTITYURL token both fall back to the
            // built-in identity address.
            if (string.IsNullOrEmpty(result) || result == "WLIDENTITYURL")
                return "https://identity.example";
            return result;
        }
    }
}
