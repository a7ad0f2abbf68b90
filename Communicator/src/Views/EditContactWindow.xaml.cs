/*
 * Once the window has loaded, lets the EditContactViewModel close it and then has the view model
 * load the contact.
 */
using System.Windows;
using ViewModels;

namespace Communicator
{
    /// <summary>
    /// Edits the contact in GlobalProperty.ContactToEdit (EditContactViewModel).
    /// </summary>
    public partial class EditContactWindow : Window
    {
        public EditContactWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is EditContactViewModel viewModel)
            {
                // Set before Load, so the view model can already close the window while loading.
                viewModel.CloseWindowAction = Close;
                viewModel.Load();
            }
        }
    }
}
