/*
 * Start-up progress: how far the log-in and the loading of the company have come.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using ViewModels.Messages;

namespace ViewModels
{
    public class StartupViewModel : ViewModelBase
    {
        private int _progress;

        public StartupViewModel()
        {
            Messenger.Default.Register<ContextLoadingProgressMessage>(this, m => Progress = m.Progress);
            Messenger.Default.Register<MainLogoutMessage>(this, m => Progress = 0);
        }

        /// <summary>0-100 while a company loads.</summary>
        public int Progress
        {
            get => _progress;
            set
            {
                if (Set(ref _progress, value))
                    RaisePropertyChanged(nameof(IsLoading));
            }
        }

        public bool IsLoading => Progress > 0 && Progress < 100;
    }
}
