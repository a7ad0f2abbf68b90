/*
 * Configures the MVVM Light SimpleIoc container once per application run, and gives screens one
 * object through which to reach the view models and global services it holds. The static
 * constructor first points the CommonServiceLocator at SimpleIoc.Default. It then registers
 * interface mappings and concrete view model types, and finally resolves a handful of view models
 * so they exist before any screen asks for them. Every instance property is a thin getter over
 * ServiceLocator.Current, so all locator objects share the same container and the same cached
 * instances.
 */
using Helpers;
using Helpers.CyrptoService;
using CommonServiceLocator;
using Models.DesignModels;
using Models.Interfaces;
using ViewModels.Globals;
using ViewModels.Switchboard;

namespace ViewModels.Locator
{
    /*=============================================================================
     * Initialize all the ViewModel
     *============================================================================*/
    public class ViewModelLocator
    {
        /*=============================================================================
         * Initialize all the ViewModel
         *============================================================================*/
        static ViewModelLocator()
        {
            // Must run before any ServiceLocator.Current call, including the eager resolutions
            // below and every property getter, because Current has no provider until it is set.
            // Because this is a static constructor, it runs only once, before the first locator
            // instance is created.
            ServiceLocator.SetLocatorProvider(() => 
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default);

            // True only when the view is loaded by a XAML designer rather than a running
            // application; only then is IUserSettings mapped, to DesignUserSettings, so
            // design-time previews can resolve it.
            if (GalaSoft.MvvmLight.ViewModelBase.IsInDesignModeStatic)
            {
                GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<IUserSettings, 
                    DesignUserSettings>();
            }
            else
            {


            }


           

            // Interface registrations let SimpleIoc satisfy constructor parameters typed
            // IGlobalProperty or IGlobalPhoneControl with a single shared instance each, created
            // on first request.
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<IGlobalProperty,
                GlobalProperty>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<IGlobalPhoneControl, 
                GlobalPhoneControl>();

            // SmsClient is named with its Handlers namespace because that namespace is not among
            // the using directives.
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<ISmsClient,
                Handlers.SmsClient>();

            // The handlers and data of the one ContextCenter that GlobalProperty holds.
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<IContextCenter>(() => ServiceLocator.Current.GetInstance<IGlobalProperty>().CurrentContext);
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<Models.IDataContext>(() => ServiceLocator.Current.GetInstance<IContextCenter>().DataContext);
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<ICommunicatorHandler>(() => ServiceLocator.Current.GetInstance<IContextCenter>().CommunicatorHandler);
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<ISettingsHandler>(() => ServiceLocator.Current.GetInstance<IContextCenter>().SettingsHandler);

            // Concrete view models are registered under their own type. Registering creates no
            // object, so the order of these lines does not matter as long as all of them come
            // before the first GetInstance that needs them.
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<MainWindowViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<CalendarExtendedViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<FilterLocationViewModel>();

            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<RunProgramsViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<OverviewViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<SettingsViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<LoginViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<SMSViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<FunctionsViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<ClickFunctionViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<SoftphoneViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<SwitchboardViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<CallHistoryViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<MessageTemplatesViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<StateTemplatesViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<PhonebookViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<EditContactViewModel>();

            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<ChangeStateViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<EditCustomOverviewViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<WatchViewModel>();

            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<PhoneAndStateScheduleViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<ChatViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<SwitchViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<StateHistoryViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<StartupViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<AboutWindowViewModel>();

            // HttpCommunicator is registered as a concrete class, so constructors must ask for it
            // by that class type rather than through an interface.
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<HttpCommunicator>();

            // ICryptoService and IMessageTemplateValidator follow the same interface-to-class
            // pattern; any view model asking for either receives the one cached instance.
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<ICryptoService,
                CryptoService>();

            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<IMessageTemplateValidator,
                MessageTemplateValidator>();

            // These resolutions come after every registration so that SimpleIoc can build any
            // registered dependency a constructor asks for. Each call creates and caches the
            // default instance, so these view models are constructed at start-up, and the same
            // objects are later returned by their properties. The return values are not kept here
            // because the container holds them. View models not listed are built lazily, on the
            // first read of their property.
            ServiceLocator.Current.GetInstance<StartupViewModel>();
            ServiceLocator.Current.GetInstance<FunctionsViewModel>();
            ServiceLocator.Current.GetInstance<ChatViewModel>();
            ServiceLocator.Current.GetInstance<ClickFunctionViewModel>();
            ServiceLocator.Current.GetInstance<SMSViewModel>();
            ServiceLocator.Current.GetInstance<SoftphoneViewModel>();
            ServiceLocator.Current.GetInstance<SettingsViewModel>();
            ServiceLocator.Current.GetInstance<WatchViewModel>();

        }

        /*=============================================================================
         * calendar
         *============================================================================*/
        public CalendarExtendedViewModel CalendarExtendedViewModel
        {
            // Each getter asks the container on every read instead of storing a field; SimpleIoc
            // returns its cached default instance, so repeated reads and separate locator objects
            // all see the same view model.
            get
            {
                return ServiceLocator.Current.GetInstance<CalendarExtendedViewModel>();
            }
        }

        /*=============================================================================
         * Chat
         *============================================================================*/
        public ChatViewModel ChatViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ChatViewModel>();
            }
        }

        /*=============================================================================
         * phoneAndStateSchedule
         *============================================================================*/
        public PhoneAndStateScheduleViewModel PhoneAndStateScheduleViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<PhoneAndStateScheduleViewModel>();
            }
        }
        /*=============================================================================
         * ViewModel für MainWindow.xaml
         *============================================================================*/
        public MainWindowViewModel MainWindowViewModel
        {
            get
            {
                // MainWindowViewModel is not resolved in the static constructor, so its
                // constructor runs the first time this getter is read.
                return ServiceLocator.Current.GetInstance<MainWindowViewModel>();
            }
        }

        public FilterLocationViewModel FilterLocationViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<FilterLocationViewModel>();
            }
        }

        public RunProgramsViewModel RunProgramsViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<RunProgramsViewModel>();
            }
        }

        public OverviewViewModel OverviewViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<OverviewViewModel>();
            }
        }
        public SettingsViewModel SettingsViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SettingsViewModel>();
            }
        }
        public LoginViewModel LoginViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<LoginViewModel>();
            }
        }
        public SMSViewModel SMSViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SMSViewModel>();
            }
        }
        /// <summary>
        /// The property is named FunctionViewModel while the type is FunctionsViewModel; bindings
        /// must use the property name, and renaming the property would break them.
        /// </summary>
        public FunctionsViewModel FunctionViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<FunctionsViewModel>();
            }
        }
        public ClickFunctionViewModel ClickFunctionViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ClickFunctionViewModel>();
            }
        }
        public SoftphoneViewModel SoftphoneViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SoftphoneViewModel>();
            }
        }
        public SwitchboardViewModel SwitchboardViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SwitchboardViewModel>();
            }
        }

        public CallHistoryViewModel CallHistoryViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<CallHistoryViewModel>();
            }
        }

        public MessageTemplatesViewModel MessageTemplatesViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MessageTemplatesViewModel>();
            }
        }

        public StateTemplatesViewModel StateTemplatesViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<StateTemplatesViewModel>();
            }
        }
        /// <summary>
        /// Exposes the shared IGlobalProperty instance so views can bind to it directly; it is the
        /// same object SimpleIoc passes to any registered view model whose constructor takes
        /// IGlobalProperty.
        /// </summary>
        public IGlobalProperty GlobalProperty
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IGlobalProperty>();
            }
        }

        /// <summary>
        /// Same arrangement as GlobalProperty: views and view models asking for IGlobalPhoneControl
        /// share one GlobalPhoneControl instance.
        /// </summary>
        public IGlobalPhoneControl GlobalPhoneControl
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IGlobalPhoneControl>();
            }
        }

        public PhonebookViewModel PhonebookViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<PhonebookViewModel>();
            }
        }
        /// <summary>
        /// WatchViewModel was already created in the static constructor, so this getter returns
        /// that existing instance without constructing a new one.
        /// </summary>
        public WatchViewModel WatchViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<WatchViewModel>();
            }
        }

        public EditContactViewModel EditContactViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<EditContactViewModel>();
            }
        }

        public ChangeStateViewModel ChangeStateViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ChangeStateViewModel>();
            }
        }

        public EditCustomOverviewViewModel EditCustomOverviewViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<EditCustomOverviewViewModel>();
            }
        }
 
        public SwitchViewModel SwitchViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SwitchViewModel>();
            }
        }

        public StateHistoryViewModel StateHistoryViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<StateHistoryViewModel>();
            }
        }

        /// <summary>
        /// StartupViewModel is the first view model resolved in the static constructor, so this
        /// returns the instance built at start-up.
        /// </summary>
        public StartupViewModel StartupViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<StartupViewModel>();
            }
        }

        /// <summary>
        /// AboutWindowViewModel is created on the first read and kept by the container for the rest
        /// of the run, so later reads return the same instance with whatever state it holds.
        /// </summary>
        public AboutWindowViewModel AboutWindowViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<AboutWindowViewModel>();
            }
        }
    }
}
