/*
 * Main schedule window for one contact. The constructor passes the contact to the shared schedule
 * view model. It registers callbacks through which the view model opens the repeat, phone action,
 * template and state schedule editors as modal children, clears grid selections and closes this
 * window. OnViewLoaded runs only after every callback is in place. Return in the templates grid is
 * swallowed on key down and turned into the accept state command on key up.
 */
using ViewModels;
using System.Windows;
using System.Windows.Input;

namespace Shared.Views
{
    public partial class PhoneAndStateScheduleWindow : Window
    {
        private PhoneAndStateScheduleViewModel viewModel;

        public PhoneAndStateScheduleWindow( Models.IContactNode node )
        {
            InitializeComponent();
            if( DataContext != null && DataContext is PhoneAndStateScheduleViewModel )
            {
                viewModel = DataContext as PhoneAndStateScheduleViewModel;
                viewModel.SelectedContact = node;
                viewModel.OpenRepeatWindowAction = new System.Action( OpenRepeatWindow );
                viewModel.ClearSelectionsAction = new System.Action( ClearSelections );
                viewModel.CancelStateAction = new System.Action( CustomClose );
                viewModel.OpenPhoneActionEditWindowAction = new System.Action(()=> OpenPhoneActionEditWindow());
                viewModel.OpenEditTemplatesAction = new System.Action(() => OpenEditTemplatesWindow());
                viewModel.EditStateScheduleAction = new System.Action<Models.EmployeeStateSchedule>(OpenEditStateSchedule);
                // Called last so any callback the load step triggers is already set.
                viewModel.OnViewLoaded();
            }
        }

        private void OpenEditStateSchedule(Models.EmployeeStateSchedule schedule)
        {
            // The edit state panel and its label stay hidden while the child editor is open. They
            // reappear only after ShowDialog returns.
            EditStateBorder.Visibility = Visibility.Collapsed;
            EditStateScheduleLabel.Visibility = Visibility.Collapsed;
            var window = new EditStateScheduleWindow(schedule)
            {
                Owner = this,  WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            window.ShowDialog();
            EditStateBorder.Visibility = Visibility.Visible;
            EditStateScheduleLabel.Visibility = Visibility.Visible;
        }

        private void OpenEditTemplatesWindow()
        {
            var window = new StateTemplateWindow
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            window.ShowDialog();
        }
        private void OpenPhoneActionEditWindow()
        {
            var window = new PhoneActionEditWindow
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            window.ShowDialog();

        }
         
        private void CustomClose()
        {
            Close();
        }

        private void ClearSelections()
        {
            // A selected index of -1 leaves both grids with no row selected.
            DataGridSchedules.SelectedIndex = -1;
            DataGridTemplates.SelectedIndex = -1;
        }

        private void OpenRepeatWindow()
        {
            var window = new EditRepeatScheduleWindow
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            window.ShowDialog();
        }

        private void DataGridTemplates_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Runs on key up, after key down already marked Return handled, so each Return
                // release runs the accept command once.
                viewModel.AcceptStateCommand.Execute(null);
            }
        }

        private void DataGridTemplates_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key== Key.Return)
            {
                // Marking Return handled on key down stops the DataGrid's own Return handling,
                // which would move the current row before the accept command runs.
                e.Handled = true;
            }
        }
    }
}
