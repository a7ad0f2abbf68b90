/*
 * SMS sending window. On a DataContext change it gives the SMSViewModel two callbacks, one for the
 * send result and one for closing, both run on the UI thread. A translated message box reports the
 * outcome, using the global title as its caption.
 */
using System.Windows;
using ViewModels;
using ViewModels.Handlers;
using GalaSoft.MvvmLight.Threading;
using Models;

namespace Communicator 
{
    public partial class SendSmsWindow
    {
        SMSViewModel viewModel;
        public SendSmsWindow()
        {
            DataContextChanged += SendSmsWindow_DataContextChanged;
            InitializeComponent();
        }

        private void SendSmsWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            viewModel = DataContext as SMSViewModel;
            if (viewModel != null)
            {
                viewModel.NotifySMS = NotifySms;
                viewModel.NotifyClose = CloseWindow;
            }
        }

        private void NotifySms(bool isSent)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                var caption = viewModel.GlobalProperty.Title;
                if (isSent)
                {
                    MessageBox.Show(StaticTranslations.Instance.Translate("SMS sent successfully"), caption, MessageBoxButton.OK, MessageBoxImage.Information);
                    // Only a successful send sets DialogResult to true and closes the window. A
                    // failure leaves it open so the user can try again.
                    DialogResult = true;
                    Close();
                }
                else
                {
                    MessageBox.Show(StaticTranslations.Instance.Translate("SMS was not sent, please try again."), caption, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            });
        }

        private void CloseWindow()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                Close();
            });
        }
    }
}
