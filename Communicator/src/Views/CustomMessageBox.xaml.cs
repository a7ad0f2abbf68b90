using System;
using System.Windows;
using Models;

namespace Communicator
{
    /// <summary>
    /// A message that does not block: OK closes it; when a button text is given, a second button
    /// runs the given action and closes it. It can flash in the taskbar.
    /// </summary>
    public partial class CustomMessageBox : Window
    {
        private readonly bool _flashWindow;
        private readonly Action _buttonAction;

        public CustomMessageBox(string header, string text, bool flashWindow, string buttonText, Action buttonAction)
        {
            InitializeComponent();
            Title = header;
            txtMessage.Text = text;
            _flashWindow = flashWindow;
            _buttonAction = buttonAction;
            if (!string.IsNullOrEmpty(buttonText))
            {
                btnAction.Content = buttonText;
                btnAction.Visibility = Visibility.Visible;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (_flashWindow)
                FlashWindowMachine.FlashWindow(this);
        }

        private void BtnAction_Click(object sender, RoutedEventArgs e)
        {
            _buttonAction?.Invoke();
            Close();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
