/*
 * Connects the watch editor window to a WatchViewModel. The fast flag passed at construction is
 * stored first. When the data context becomes a WatchViewModel, the window hands it a close
 * callback and, in fast mode, asks it to preselect the contact.
 */
using Communicator.Services.DTO;
using System.Windows;
using System.Windows.Controls;
using ViewModels.Switchboard;

namespace Switchboard.Views
{
    /// <summary>
    /// Interaction logic for EditWatchWindow.xaml
    /// </summary>
    public partial class EditWatchWindow : Window
    {
        private bool _fast { get; set; }

        /// <summary>
        /// The flag is stored before the subscription and InitializeComponent, because the
        /// data-context handler can fire while the XAML loads and it reads _fast.
        /// </summary>
        private void Constructor(bool fast)
        {
            _fast = fast;
            this.DataContextChanged += EditWatchWindow_DataContextChanged;
            InitializeComponent();
        }

        public EditWatchWindow(bool fast)
        {
            Constructor(fast);
        }

        private void EditWatchWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            WatchViewModel viewModel = this.DataContext as WatchViewModel;
            if (viewModel != null)
            {
                viewModel.CloseWindowAction = CloseWindow;

                if (_fast) viewModel.SetSelectedConatct();
            }
        }

        private void CloseWindow()
        {
            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                Close();
            });
        }
    }
}
