/*
 * Connects a StateTemplatesViewModel to this window. When the DataContext becomes that view model,
 * it receives a callback for opening the edit dialog and its OnLoadView runs. The callback shows
 * EditStateTemplateWindow modally, owned by this window and centered on it.
 */
using Shared.Handlers;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Threading;
using ViewModels;
using System.Windows.Threading;
using Models;
using ViewModels.Globals;

namespace Shared.Views
{
    /// <summary>
    /// Interaction logic for StateTemplateWindow.xaml
    /// </summary>
    public partial class StateTemplateWindow : Window
    {
        public StateTemplateWindow()
        {
            this.DataContextChanged += StateTemplateWindow_DataContextChanged;
            InitializeComponent();
        }

        private void StateTemplateWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = this.DataContext as StateTemplatesViewModel;
            if(viewModel != null)
            {
                viewModel.OpenEditStateTemplate = OpenEditStateTemplateWindow;
                // Runs on every DataContext change to a StateTemplatesViewModel, not only once per
                // window.
                viewModel.OnLoadView();
            }
        }

        private void OpenEditStateTemplateWindow()
        {
            var window = new EditStateTemplateWindow();
            window.Owner = this;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // ShowDialog blocks until the editor closes, so the view model's call returns only
            // after that.
            window.ShowDialog();
        }
    }
}
