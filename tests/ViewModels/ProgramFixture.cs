using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using Authentication;
using Authentication.ClaimClient;
using BackendStandIn;
using Communicator.Tests.Backend;
using Communicator.Tests.StandIns;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Extensions.Configuration;
using Models.Interfaces;
using ViewModels;
using ViewModels.Globals;
using ViewModels.Locator;
using ViewModels.Messages;

namespace Communicator.Tests.ViewModels
{
    /// <summary>
    /// Both stand-ins, the IoC registrations App makes, the locator, and anna logged in with her company loaded.
    /// The locator and the IoC container are process-wide, so the first fixture starts this one run of the
    /// program for every test class; it ends with the test run.
    /// </summary>
    public sealed class ProgramFixture
    {
        private static readonly object Gate = new object();
        private static Host backend;
        private static HttpStandInProcess http;
        private static ViewModelLocator locator;
        private static bool loginWindowOpened;
        private static LoginResult loginResult;

        public Host Backend => backend;
        public HttpStandInProcess Http => http;
        public ViewModelLocator Locator => locator;
        public MainWindowViewModel Main => locator.MainWindowViewModel;
        public IGlobalProperty Global => Main.GlobalProperty;
        public bool LoginWindowOpened => loginWindowOpened;
        public LoginResult LoginResult => loginResult;

        public ProgramFixture()
        {
            lock (Gate)
                if (locator == null)
                    Start();
        }

        private static void Start()
        {
            AppDomain.CurrentDomain.DomainUnload += (s, e) => Stop();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Stop();
            // The program waits on tasks synchronously while the in-process WCF stand-in answers on pool threads:
            // enough threads from the start, so that no net.tcp open waits for the pool to grow.
            ThreadPool.SetMinThreads(64, 64);
            int port = HttpStandInProcess.FreePort();
            http = HttpStandInProcess.Start("net.tcp://127.0.0.1:" + port);
            backend = Host.Start(port, identityUrl: http.BaseUrl + "/identity");
            IConfiguration configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["IdentityURL"] = http.BaseUrl + "/identity/", ["ClientSecret"] = "secret", ["WLoperatorID"] = "1",
                ["DefaultNamespace"] = "Tests" + Guid.NewGuid().ToString("N"), ["DiscoverURL"] = http.BaseUrl,
                ["GatewayURL"] = http.BaseUrl + "/gateway", ["LogURL"] = http.BaseUrl + "/log"
            }).Build();
            SimpleIoc.Default.Register<IUserSettings>(() => new global::Models.DesignModels.DesignUserSettings());
            SimpleIoc.Default.Register(() => configuration);
            SimpleIoc.Default.Register<IToken, Token>();
            SimpleIoc.Default.Register<ILoginClient>(() => new LoginClient(configuration));
            SimpleIoc.Default.Register<ICredentialStore>(() => new MemoryStore());
            SimpleIoc.Default.Register<ITokenManager, TokenManager>();
            SimpleIoc.Default.Register<CredentialManager.IManageCredentials>(() => new NoCredentials());
            SimpleIoc.Default.Register(() => new HttpClient(new IdentityTokenDelegatingHandler(configuration, new HttpClient(), SimpleIoc.Default.GetInstance<ITokenManager>())));
            SimpleIoc.Default.Register<global::Communicator.Infrastructure.Interfaces.Clients.IResellerMobileClient, global::Communicator.Infrastructure.Clients.ResellerMobileClient>();

            var program = new ViewModelLocator();
            MainWindowViewModel main = program.MainWindowViewModel;
            main.OpenLoginWindowAction = _ => loginWindowOpened = true;
            main.ChangeMainViewAction = _ => { };
            main.WindowLoaded();
            LoginViewModel login = program.LoginViewModel;
            login.UserName = "anna";
            login.Password = "anna-pw";
            // A log-in that finds no connection to the server is tried again, as a user would (seen now and then under load).
            loginResult = LoginResult.NoConnectionToServer;
            for (int attempt = 0; attempt < 3 && loginResult == LoginResult.NoConnectionToServer; attempt++)
                loginResult = login.Login().Result;
            Messenger.Default.Send(new MainIsLoginWindowOpenMessage(false));
            Wait(() => main.GlobalProperty.IsLoadingComplated && main.GlobalProperty.SelectedContact?.DefaultExtension?.IsRegistered == true, 30000);
            locator = program;
        }

        private static void Stop()
        {
            lock (Gate)
            {
                http?.Dispose();
                backend?.Dispose();
                http = null;
                backend = null;
            }
        }

        /// <summary>Waits for what the program does on other threads; under Mono a WCF reply now and then comes seconds late.</summary>
        public static bool Wait(Func<bool> condition, int milliseconds = 30000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        private sealed class MemoryStore : ICredentialStore
        {
            private IToken token;
            public void Save(IToken value) => token = value;
            public IToken Load() => token;
            public void Clear() => token = null;
        }

        private sealed class NoCredentials : CredentialManager.IManageCredentials
        {
            public void SaveCredentials(string target, string userName, string password) { }
            public System.Net.NetworkCredential GetCredentials(string target) => null;
            public void DeleteCredentials(string target) { }
        }
    }
}
