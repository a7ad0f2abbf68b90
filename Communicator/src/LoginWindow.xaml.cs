using System;
using System.Diagnostics;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using ViewModels;
using ViewModels.Messages;

namespace Communicator
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    
    public partial class LoginWindow : Window
    {
        LoginViewModel viewModel = null;

        public LoginWindow()
        {

            //Subscribe to event to be able to set the password in viewmodel when databound
            DataContextChanged += LoginWindow_DataContextChanged;

            Loaded += LoginWindow_Loaded;

            InitializeComponent();
        }

        private async void LoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            viewModel = DataContext as LoginViewModel;

            if(viewModel != null)
            {
                viewModel.LoadData();

                txtPassword.Password = viewModel.Password;

                if (viewModel.Autologin)
                {
                    btnLogin.IsEnabled = false;

                    await viewModel.TryAutoLogin();

                    btnLogin.IsEnabled = true;
                }
            }
        }

        private void LoginWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            viewModel = DataContext as LoginViewModel;

            if (viewModel != null)
            {
                viewModel.GetPassword = new Func<string>(GetPassword);
                viewModel.CloseLoginWindowOnSucces = new Action(LoggedInCloseWindow);
                viewModel.CloseLoginWindow = new Action(CloseWindow);
            }
        }

        // close the view from viewmodel
        private void CloseWindow()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                Close();
            });
        }

        //Get the password for viewmodel
        public string GetPassword()
        {
            return txtPassword.Password;
        }

        //Called from viewmodel on succesfull login
        private void LoggedInCloseWindow()
        {  
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                DialogResult = true;
                // close the window
                this.Close();
            });
        }
        
        //Login button clicked call login function in viewmodel
        private async void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            btnLogin.IsEnabled = false;
            if (viewModel != null)
            {
                await viewModel .Login() ;
            }
            btnLogin.IsEnabled = true;
        }

        //Cancel button clicked
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (viewModel != null)
            {
                viewModel.SaveLoginInfo();
            }
            // set dialog result
            DialogResult = false;
            // close the window
            Close();
        }

        /// <summary>
        /// OnClosed override
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            if (viewModel != null)
            {
                viewModel.GetPassword = null;
                viewModel.CloseLoginWindowOnSucces = null;
                viewModel.CloseLoginWindow = null;
                Messenger.Default.Send<MainIsLoginWindowOpenMessage>(new MainIsLoginWindowOpenMessage(false));
            }
        }
        /// <summary>
        /// PasswordChanged event, shows the watermark while the password is empty and hides it otherwise
        /// </summary>
        private void txtPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtPassword.Password)){
                txtWatermark.Visibility = Visibility.Visible;
            }
            else{
                txtWatermark.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The event of sunchronisation of time button
        /// </summary>
        private void btnSynchronizeTime_Click(object sender, RoutedEventArgs e)
        {
            ProcessStartInfo psi = new ProcessStartInfo("ms-settings:dateandtime");
            Process.Start(psi);
        }
    }
}
