/*
 * Group text message window that gives its PhonebookViewModel a close callback. When the tab is
 * selected, it asks the view model to re-raise its group message properties so the bound fields
 * refresh.
 */
using System.Windows;
using System.Windows.Controls;
using ViewModels.Switchboard;

namespace Switchboard.Views
{
    /// <summary>
    /// Interaction logic for GroupSMSWindow.xaml
    /// </summary>
    public partial class GroupSMSWindow : Window
    {
        PhonebookViewModel viewModel;

        public GroupSMSWindow()
        {
            this.DataContextChanged += GroupSMSWindow_DataContextChanged;
            InitializeComponent();
        }

        private void GroupSMSWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext is PhonebookViewModel)
            {
                viewModel = this.DataContext as PhonebookViewModel;
                viewModel.CloseGroupSMSWindowAction = CustomClose;
            }
        }

        private void TabItem_Selected(object sender, RoutedEventArgs e)
        {
            if (viewModel != null)
            {
                viewModel.RaiseGroupSMSProperties();
            }
        }
        private void CustomClose()
        {
            // Always queued on the dispatcher, even from the UI thread, so Close runs only after
            // the current handler returns.
            this.Dispatcher.BeginInvoke(new System.Action(() => { Close(); }));
        }
    }
}
