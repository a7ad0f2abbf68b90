/*
 * Lets the user manage the contacts in a chat through the ChatViewModel in its DataContext.
 * Releasing the left button anywhere refreshes contacts and clears every selection. The view model
 * closes the window through CustomClose, which first asks for the main window to be restored.
 */
using System;
using GalaSoft.MvvmLight.Messaging;
using ViewModels;
using ViewModels.Messages;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for ChatImportContactWindow.xaml
    /// </summary>
    public partial class ChatImportContactWindow : Window
    {
        private ChatViewModel viewModel;

        public ChatImportContactWindow()
        {
            InitializeComponent();
            MouseUp += Custom_MouseUpEvent;

            // Read right after InitializeComponent, so only a context set by the XAML counts.
            // Without one, mouse-up does nothing and the view model cannot close the window.
            if (DataContext != null && DataContext is ChatViewModel)
            {
                viewModel = DataContext as ChatViewModel;
                viewModel.CloseImportContactWindowAction = CustomClose;
            }
        }

        private void Custom_MouseUpEvent(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Released)
            {
                if (viewModel != null)
                {
                    viewModel.RaiseContacts();
                    viewModel.SelectedEmployee = null;
                    listViewAvailableContacts.UnselectAll();
                    listViewPeopleInChat.UnselectAll();
                }
            }
        }

        private void CustomClose()
        {
            // Invoke lets the view model call this from any thread.
            Dispatcher.Invoke(new Action(() =>
            {
                Messenger.Default.Send(new RestoreMainWindowMessage());
                Close();
            }));
        }

    }
}
