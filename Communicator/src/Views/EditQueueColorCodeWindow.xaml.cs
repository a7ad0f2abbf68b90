/*
 * Dialog window that the overview view model can close and whose text box accepts only numeric
 * characters. Once an OverviewViewModel arrives as DataContext, its CloseColorCodeWindowAction is
 * set to close this window on the UI thread.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Threading;
using ViewModels;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for EditQueueColorCodeWindow.xaml
    /// </summary>
    public partial class EditQueueColorCodeWindow : Window
    {
        private OverviewViewModel viewModel;

        public EditQueueColorCodeWindow()
        {
            // Subscribed before InitializeComponent so a DataContext assigned while the XAML loads
            // is also seen.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(EditQueueColorCodeWindow_DataContextChanged);

            InitializeComponent();
        }

        private void EditQueueColorCodeWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext != null && this.DataContext is OverviewViewModel)
            {
                this.viewModel = this.DataContext as OverviewViewModel;
                this.viewModel.CloseColorCodeWindowAction = new Action(this.CustomClose);
            }
        }

        private void CustomClose()
        {
            // Runs the close directly on the UI thread, or queues it there from other threads.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                this.Close();
            });
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }

        private static bool IsTextAllowed(string text)
        {
            // Rejects typed text containing any character besides digits, '.' or '-'; "12.5"
            // passes, "1a" fails.
            Regex regex = new Regex("[^0-9.-]+");
            return !regex.IsMatch(text);
        }
    }
}
