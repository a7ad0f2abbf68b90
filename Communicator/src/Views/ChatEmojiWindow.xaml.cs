/*
 * Shows a small topmost emoji popup at a given screen point and closes it shortly after its list
 * view loses focus or input capture. If focus or capture comes back first, the pending close is
 * cancelled. A one-shot 100 ms timer drives the close, and its callback is sent to the UI thread.
 * The view model can also close the popup through the action this window registers on it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Timers;
using ViewModels;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for ChatEmojiWindow.xaml
    /// </summary>
    public partial class ChatEmojiWindow : Window
    {
        /// <summary>
        /// Anchor point in screen coordinates, used once the window's size is known.
        /// </summary>
        private int _x;
        private int _y;
        private Timer _closingTimer;
        private ChatWindowViewModel viewModel;

        public ChatEmojiWindow(int x, int y, object dataContext)
        {
            _x = x;
            _y = y;
            Loaded += ChatEmojiWindow_Loaded;
            // Subscribed before DataContext is assigned, so the handler runs for the initial
            // context and registers the close action.
            DataContextChanged += ChatEmojiWindow_DataContextChanged;
            DataContext = dataContext;
            InitializeComponent();
        }

        private void ChatEmojiWindow_GotMouseCapture(object sender, MouseEventArgs e)
        {
            StopTimer();
        }

        private void ChatEmojiWindow_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            StopTimer();
        }

        private void ChatEmojiWindow_GotFocus(object sender, RoutedEventArgs e)
        {
            StopTimer();
        }

        private void ChatEmojiWindow_GotTouchCapture(object sender, TouchEventArgs e)
        {
            StopTimer();
        }

        private void ChatEmojiWindow_GotStylusCapture(object sender, StylusEventArgs e)
        {
            StopTimer();
        }

        private void ChatEmojiWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A context that is not a ChatWindowViewModel leaves the previous view model in place,
            // and the close action is registered on it again.
            if (DataContext != null && DataContext is ChatWindowViewModel)
                viewModel = DataContext as ChatWindowViewModel;
            if (viewModel != null)
            {
                viewModel.CloseEmojiWindowAction = CustomClose;
            }
        }

        private void ChatEmojiWindow_LostTouchCapture(object sender, TouchEventArgs e)
        {
            SetupClosingTimer();
        }

        private void ChatEmojiWindow_LostStylusCapture(object sender, StylusEventArgs e)
        {
            SetupClosingTimer();
        }

        private void ChatEmojiWindow_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SetupClosingTimer();
        }

        private void ChatEmojiWindow_LostFocus(object sender, RoutedEventArgs e)
        {
            SetupClosingTimer();
        }

        private void CustomClose()
        {
            Close();
        }

        private void ChatEmojiWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Done on Loaded because ActualWidth and ActualHeight are only measured then. For x =
            // 500, y = 400 and a 300 by 200 window, Left = 500 - 255 = 245 and Top = 200, so the
            // right edge sits 45 past x and the bottom edge at y.
            Left = _x - (ActualWidth - 45);
            Top = _y - ActualHeight;
        }

        private void SetupClosingTimer()
        {
            // Disposing the previous timer stops it, so only the newest scheduled close can fire.
            if (_closingTimer != null)
            {
                _closingTimer.Dispose();
            }
            _closingTimer = new Timer(100);
            // Fires once, 100 ms after the last loss of focus or capture, unless StopTimer
            // disposes it first.
            _closingTimer.AutoReset = false;
            _closingTimer.Enabled = true;
            _closingTimer.Elapsed += _closingTimer_Elapsed;
        }

        private void StopTimer()
        {
            if (_closingTimer != null)
            {
                _closingTimer.Dispose();
            }
        }

        private void _closingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread, so the close is queued onto the window's
            // dispatcher.
            Dispatcher.BeginInvoke(new Action(() => CustomClose()));
        }

        private void ListView_Loaded(object sender, RoutedEventArgs e)
        {
            ListView emojiListView = sender as ListView;
            // Lost events schedule the close and Got events cancel it. The list is focused at the
            // end, so a later click outside the popup causes the loss that closes it.
            emojiListView.LostFocus += ChatEmojiWindow_LostFocus;
            emojiListView.LostKeyboardFocus += ChatEmojiWindow_LostKeyboardFocus;
            emojiListView.LostStylusCapture += ChatEmojiWindow_LostStylusCapture;
            emojiListView.LostTouchCapture += ChatEmojiWindow_LostTouchCapture;

            emojiListView.GotFocus += ChatEmojiWindow_GotFocus;
            emojiListView.GotKeyboardFocus += ChatEmojiWindow_GotKeyboardFocus;
            emojiListView.GotMouseCapture += ChatEmojiWindow_GotMouseCapture;
            emojiListView.GotStylusCapture += ChatEmojiWindow_GotStylusCapture;
            emojiListView.GotTouchCapture += ChatEmojiWindow_GotTouchCapture;
            emojiListView.Focus();
        }
    }
}
