/*
 * Caller history list whose code-behind builds the XAML layout and can force the items control to
 * redraw its entries.
 */
using System.Windows;
using System.Windows.Controls;
using ViewModels;
using GalaSoft.MvvmLight.Threading;

namespace Switchboard.Views
{
    /// <summary>
    /// Interaction logic for CallerHistoryUserControl.xaml
    /// </summary>
    public partial class CallerHistoryUserControl : UserControl
    {

        

        public CallerHistoryUserControl()
        {
            InitializeComponent();

            SwitchboardViewModel vm = DataContext as SwitchboardViewModel;
        }


        private void UpdateCallHistory()
        {
            // Refresh rebuilds the items view from the bound source, so entries that changed
            // without a collection notification are shown again.
            ItemControlCallHistory.Items.Refresh();
        }

    }
}
