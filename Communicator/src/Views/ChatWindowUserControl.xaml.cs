/*
 * Code-behind for the chat conversation view. When the DataContext becomes a ChatWindowViewModel,
 * it hands the view model actions that run through the dispatcher. These scroll, focus the message
 * box, and open the file picker, the emoji popup and the contact-import dialog. Key-ups in the
 * message box report typing, and a plain Enter sends the message. Focusing the box or pressing a
 * mouse button in the control marks messages read. On load it adds a band of translucent
 * rectangles to messagePart.
 */
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ViewModels;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for ChatWindowUserControl.xaml
    /// </summary>
    public partial class ChatWindowUserControl : UserControl
    {
        private ChatWindowViewModel viewModel;

        public ChatWindowUserControl()
        {
            DataContextChanged += ChatWindowUserControl_DataContextChanged;
            Loaded += ChatWindowUserControl_Loaded;
            InitializeComponent();
        }

        private void ChatWindowUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // One rectangle per pass, with heights running from 20 down to 1, all filled with the
            // same translucent white.
            for (int i = 20; i > 0; i--)
            {
                Rectangle rect = new Rectangle
                {
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Margin = new Thickness(0, -1, 18, 0),
                    Fill = (SolidColorBrush)(new BrushConverter().ConvertFrom("#4DFFFFFF")),
                    Height = i
                };

                messagePart.Children.Add(rect);
            }
        }

        private void ChatWindowUserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            viewModel = DataContext as ChatWindowViewModel;
            if (viewModel != null)
            {
                viewModel.ScrollToBottomAction = ScrollToBottom;
                viewModel.OpenImportContactAction = OpenImportContactWindow;
                viewModel.OpenEmojiWindowAction = OpenEmojiWindow;
                viewModel.OpenFileTransferAction = OpenFileTransfer;
                viewModel.FocusTextAreaAction = FocusTextMessageArea;

                if (viewModel.Chat != null)
                {
                    // Focus is queued rather than set now, so it is applied after the current
                    // update, once the text box can take it.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        txtMsg.Focus();
                        Keyboard.Focus(txtMsg);
                    }));
                }
            }
            // Runs even when the new context is not a ChatWindowViewModel.
            scrollView.ScrollToBottom();
        }

        private void FocusTextMessageArea()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                txtMsg.Focus();
            }));
        }

        private void OpenFileTransfer()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                OpenFileDialog fileBrowseDialog = new OpenFileDialog();
                fileBrowseDialog.Multiselect = true;
                fileBrowseDialog.ShowDialog();
                // The opened streams and the file names come from the same selection and are
                // passed together to SendFiles.
                var selectedFiles = fileBrowseDialog.OpenFiles();
                var fileNames = fileBrowseDialog.FileNames;

                if (viewModel != null && selectedFiles != null)
                    viewModel.SendFiles(selectedFiles, fileNames);

            }));
        }

        private void OpenEmojiWindow()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                // The anchor is the horizontal center of the button's top edge in screen
                // coordinates. With Manual startup location, the popup's Loaded handler places it
                // above the button from this point.
                var tmp = btnEmoji.PointToScreen(new Point(0, 0));
                tmp.X += (btnEmoji.ActualWidth / 2);

                // Passing DataContext lets the popup register its close action on the same view
                // model.
                var window = new ChatEmojiWindow((int)tmp.X, (int)tmp.Y, DataContext);
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Topmost = true;
                window.Show();
            }));
        }

        private void OpenImportContactWindow()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                ChatImportContactWindow contactWindow = new ChatImportContactWindow();
                contactWindow.Owner = Window.GetWindow(this);
                contactWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                contactWindow.ShowDialog();
            }));
        }

        private void ScrollToBottom()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                // Skipped while the scroll viewer is not yet loaded.
                if (scrollView != null && scrollView.IsLoaded)
                    scrollView.ScrollToBottom();
            }));
        }

        private void txtMsg_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (viewModel != null)
            {
                // Every key-up, Enter included, reports typing.
                viewModel.StartTyping();
                if (e.Key == Key.Return || e.Key == Key.Return)
                {
                    bool withShift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
                    bool withCtrl = Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftCtrl);
                    // Shift+Enter or Ctrl+Enter keeps the line break in the text, and only a plain
                    // Enter sends.
                    if (!withShift && !withCtrl)
                    {
                        //remove enter from txt
                        var _txt = sender as TextBox;
                        // Strips the two characters before the caret, the \r\n a plain Enter
                        // leaves behind. For "hi\r\n" with the caret at 4, Remove(2, 2) leaves
                        // "hi". With the caret at 0 or 1 the text is kept, since the start index
                        // would be negative.
                        if (_txt != null && _txt.CaretIndex > 1)
                            _txt.Text = _txt.Text.Remove(_txt.CaretIndex - 2, 2);

                        viewModel.SendMessage();
                    }
                }
            }
        }

        private void txtMsg_GotFocus(object sender, RoutedEventArgs e)
        {
            if (viewModel != null)
            {
                viewModel.MessagesRead();
            }

        }

        /// <summary>
        /// A preview event, so it fires even when a child control handles the mouse down.
        /// </summary>
        private void UserControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (viewModel != null)
            {
                viewModel.MessagesRead();
            }
        }
    }
}
