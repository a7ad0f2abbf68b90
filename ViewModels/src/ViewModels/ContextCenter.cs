/*
 * Serves as the shared application context: each handler is built on first access of its property
 * and cached in a field, and later calls get the same instance. Most handlers get the same
 * GlobalProperty and the single DataContext from this class. CommunicatorHandler pulls its HTTP
 * client, token manager and SMS client from SimpleIoc, and RunProgramHandler reuses
 * CommunicatorHandler's AsteriskCallbackService. LoadContext starts the communicator and calendar
 * handlers behind a flag, and Dispose releases the communicator and light handlers.
 */
using CommonDTO;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Helpers;
using Models;
using Models.Interfaces;
using Models.Settings;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ViewModels.Globals;
using ViewModels.Handlers;
using ViewModels.Messages;

namespace ViewModels
{
    public class ContextCenter : ObservableObject, IDisposable, IContextCenter
    {
        /// <summary>
        /// Backing fields for the lazily created handlers; each stays null until its getter first
        /// runs, and _lightHandler is also reset to null by DeactivateLightHandler and Dispose.
        /// </summary>
        private IGoogleHandler _googleHandler;
        private IDataContext _dataContext;
        private ICommunicatorHandler _communicatorHandler;
        private ICalendarHandler _calendarHandler;
        private ILightHandler _lightHandler;
        private IOutlookHandler _outlookHandler;
        private ISettingsHandler _settingsHandler;
        private IWatchHandler _watchHandler;
        private IRunProgramHandler _runProgramHandler;
        private IProgramArgumentsHandler _programArgumentsHandler;

        public ContextCenter(IUserSettings userSettings, IGlobalProperty globalProperty)
        {
            GlobalProperty = globalProperty;
            UserSettings = userSettings;
        }

        public IGlobalProperty GlobalProperty { get; set; }
        private IUserSettings UserSettings { get; set; }

        public IGoogleHandler GoogleHandler
        {
            get
            {
                if (_googleHandler == null)
                {
                    // GoogleHandler gets its own new HttpClient, unlike CommunicatorHandler, which
                    // takes the one registered in SimpleIoc.
                    var client = new HttpClient();
                    _googleHandler = new GoogleHandler(this, client);
                }

                return _googleHandler;
            }
        }

        public IDataContext DataContext
        {
            get
            {
                if (_dataContext == null) _dataContext = new DataContext();
                return _dataContext;
            }
        }

        public ICommunicatorHandler CommunicatorHandler
        {
            get
            {
                if (_communicatorHandler == null)
                {
                    // These three types must be registered in SimpleIoc.Default before this getter
                    // first runs; reading DataContext below also creates the data context if it
                    // does not exist yet.
                    var client = SimpleIoc.Default.GetInstance<HttpClient>();
                    var manager = SimpleIoc.Default.GetInstance<Authentication.ITokenManager>();
                    var _smsClient = SimpleIoc.Default.GetInstance<ISmsClient>();
                    _communicatorHandler = new CommunicatorHandler(DataContext, GlobalProperty, manager, client, _smsClient);
                }
                return _communicatorHandler;
            }
        }

        public ICalendarHandler CalendarHandler
        {
            get
            {
                if (_calendarHandler == null)
                    _calendarHandler = new CalendarHandler(GlobalProperty, UserSettings);
                return _calendarHandler;
            }
        }

        public ILightHandler LightHandler
        {
            get
            {
                // Without BusyLight access this returns null, and because the field stays null the
                // access check runs again on every read, so access granted later yields a handler
                // then.
                if (_lightHandler == null && GlobalProperty.HaveAccess(Functions.BusyLight)) _lightHandler = new BusyLightHandler(GlobalProperty);
                return _lightHandler;
            }
        }

        public IOutlookHandler OutlookHandler
        {
            get
            {
                if (_outlookHandler == null)
                    _outlookHandler = new OutlookHandler(DataContext, GlobalProperty);
                return _outlookHandler;
            }
        }

        public ISettingsHandler SettingsHandler
        {
            get
            {
                if (_settingsHandler == null)
                    _settingsHandler = new SettingsHandler(GlobalProperty, DataContext, UserSettings);
                return _settingsHandler;
            }
        }

        public IWatchHandler WatchHandler
        {
            get
            {
                // Same rule as LightHandler: null without Watch access, and the check is repeated
                // on each read until a handler exists.
                if (_watchHandler == null && GlobalProperty.HaveAccess(Functions.Watch)) _watchHandler = new WatchHandler(DataContext);
                return _watchHandler;
            }
        }

        public IRunProgramHandler RunProgramHandler
        {
            get
            {
                if (_runProgramHandler == null)
                {
                    // Reading CommunicatorHandler here creates it if needed, so this handler
                    // listens on the same AsteriskCallbackService as the rest of the context.
                    _runProgramHandler = new RunProgramHandler(DataContext, CommunicatorHandler.AsteriskCallbackService, GlobalProperty);
                }
                return _runProgramHandler;
            }
        }

        public IProgramArgumentsHandler ProgramArgumentsHandler
        {
            get
            {
                if (_programArgumentsHandler == null)
                    _programArgumentsHandler = new ProgramArgumentsHandler(GlobalProperty);
                return _programArgumentsHandler;
            }
        }

        public CommunicatorSetting CurrentSettings
        {
            get
            {
                return SettingsHandler?.CurrentSettings;
            }
        }

        private QueueAgentsManager _manageQueueAgentsFluent;
        /// <summary>
        /// Created on first read with this context passed in, then reused.
        /// </summary>
        public QueueAgentsManager ManageQueueAgentsFluent => _manageQueueAgentsFluent ?? (_manageQueueAgentsFluent = new QueueAgentsManager(this));

        /// <summary>
        /// 0 means no load is running, 1 means LoadContext is busy.
        /// </summary>
        private int asyncConnectLock = 0;
        public void LoadContext(Company company, bool isRefresh)
        {
            // Exchange writes 1 and returns the old value, so only a caller that saw 0 runs the
            // load; a second call while one is running returns at once, without waiting and
            // without loading.
            if (Interlocked.Exchange(ref asyncConnectLock, 1) == 0)
            {
                try
                {
                    // CommunicatorHandler is started before CalendarHandler; the work runs on a
                    // pool task but WaitAll blocks the caller until both are done, and an
                    // exception comes out of WaitAll wrapped in an AggregateException while
                    // finally still clears the flag.
                    var task = Task.Factory.StartNew(() =>
                    {
                        CommunicatorHandler.Start(company, isRefresh);
                        CalendarHandler.Start();
                    });
                    Task.WaitAll(task);
                }
                finally
                {
                    Interlocked.Exchange(ref asyncConnectLock, 0);
                }
            }
        }

        public bool SendMailLocal(string email, string subject, string body)
        {
            if (!string.IsNullOrWhiteSpace(body))
            {
                body = Uri.EscapeDataString(body);
            }
            // Example: email "a@b", subject "Hi there", body "x y" gives
            // "mailto:a@b?subject=Hi%20there&body=x%20y"; with no subject the body follows "?".
            // The email is not escaped, and a blank subject or body is left out.
            var mailLink = "mailto:" + email + (string.IsNullOrWhiteSpace(subject) ? "" : "?subject=" + Uri.EscapeDataString(subject)) + (string.IsNullOrWhiteSpace(body) ? "" : (string.IsNullOrWhiteSpace(subject) ? "?" : "&") + "body=" + body);
            return StartMailService(mailLink);
        }

        private bool StartMailService(string StartInfoFileName)
        {
            if (!string.IsNullOrWhiteSpace(StartInfoFileName))
            {
                try
                {
                    // The mailto link is used as the file name to start; any exception is logged
                    // and the method returns false.
                    var procces = new Process();
                    procces.StartInfo.FileName = StartInfoFileName;

                    return procces.Start();
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex);
                }
            }

            return false;
        }

        public void ActivateLightHandler()
        {
            // Unlike the LightHandler getter, this creates the handler without checking BusyLight
            // access.
            if (_lightHandler == null)
                _lightHandler = new BusyLightHandler(GlobalProperty);
            LightHandler.Start();
        }

        public void DeactivateLightHandler()
        {
            if (LightHandler != null)
            {
                // Clearing the field after Dispose lets the next read or ActivateLightHandler
                // build a fresh handler.
                LightHandler.Dispose();
                _lightHandler = null;
            }
        }

        public void Dispose()
        {
            try
            {
                // Errors are logged, not thrown; if the communicator handler throws here, the
                // light handler is not disposed in this call.
                CommunicatorHandler?.Dispose();
                _lightHandler?.Dispose();
                _lightHandler = null;
            }
            catch (Exception e)
            {
                Logger.LogError(e);
            }
        }
    }
}
