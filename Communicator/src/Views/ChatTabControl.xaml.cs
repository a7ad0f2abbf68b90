/*
 * Hosts the chat tab and gives the ChatViewModel from its DataContext two actions. One opens the
 * contact-import dialog and the other opens detached chat windows, both on the UI thread. The view
 * model is read right after InitializeComponent, so it must come from the DataContext the XAML
 * sets.
 */
using ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for ChatTabControl.xaml
    /// </summary>
    public partial class ChatTabControl : UserControl
    {
        private ChatViewModel viewModel;

        public ChatTabControl()
        {
            InitializeComponent();
            viewModel = DataContext as ChatViewModel;
            viewModel.OpenImportContactWindowAction = OpenContactWindow;
            viewModel.OpenChatWindowAction = OpenChatWindow;
        }

        /// <summary>
        /// opens the import contact window as a dialog
        /// </summary>
        private void OpenContactWindow()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                ChatImportContactWindow contactWindow = new ChatImportContactWindow();
                // Centered over the window hosting this control, and ShowDialog blocks until the
                // dialog closes.
                contactWindow.Owner = Window.GetWindow(this);
                contactWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                contactWindow.ShowDialog();
            }));
        }

        /// <summary>
        /// will push new external chat window
        /// </summary>
        private void OpenChatWindow(global::Models.Chat chat, ChatWindowViewModel viewModel)
        {
            // The viewModel parameter hides the field, so the new window gets the view model
            // passed in rather than this tab's.
            Dispatcher.Invoke(new Action(() =>
                {
                    ChatWindow chatWindow = new ChatWindow(chat, viewModel);
                    Window window = Window.GetWindow(Parent);
                    // With no host window found, the chat window is shown without an owner.
                    if (window != null)
                        chatWindow.Owner = window;

                    chatWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    // The window is not shown if it is already closing by this point.
                    if (!chatWindow.IsClosing)
                        chatWindow.Show();
                }));
        }
    }
}
