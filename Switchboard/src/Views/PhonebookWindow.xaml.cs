/*
 * Connects the phonebook window to its view model. When a PhonebookViewModel arrives as
 * DataContext, the window gives it callbacks that open the edit and group message dialogs and
 * close the window, then reports that the window is open. When the window closes it reports that
 * as well. Every callback moves onto the UI thread before it creates or closes a window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using ViewModels.Switchboard;
using GalaSoft.MvvmLight.Threading;

namespace Switchboard.Views
{
    public partial class PhonebookWindow : Window
    {
        /// <summary>
        /// Set only from DataContext. It stays null when the context is another type, and then the
        /// closing notice is skipped.
        /// </summary>
        private PhonebookViewModel viewModel;
        public PhonebookWindow()
        {
            DataContextChanged += PhonebookWindow_DataContextChanged;
            Closing += new CancelEventHandler(PhonebookWindow_Closing);


            InitializeComponent();
        }
        void PhonebookWindow_Closing(object sender, CancelEventArgs e)
        {
            if (viewModel != null)
                viewModel.WindowIsClosing();
        }

        void PhonebookWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            viewModel = DataContext as PhonebookViewModel;
            if (viewModel != null)
            {
                // The callbacks are assigned before WindowIsOpen runs, so they are already in
                // place when it does.
                viewModel.OpenEditWindowAction = new Action(OpenEditWindow);
                viewModel.CloseWindowAction = new Action(CloseWindow);
                viewModel.OpenGroupSMSWindowAction = new Action(OpenGroupSMSWindow);
                viewModel.WindowIsOpen();
            }
        }

        void OpenGroupSMSWindow()
        {
            // Queued on this window's dispatcher, so the modal dialog opens after the current call
            // returns; it is owned by this window and centred on it.
            this.Dispatcher.BeginInvoke(
                (Action)(() =>
                {
                    GroupSMSWindow gsw = new GroupSMSWindow();
                    gsw.Owner = this;
                    gsw.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    gsw.ShowDialog();
                }));
        }

        void CloseWindow()
        {
            // CheckBeginInvokeOnUI runs the body at once on the UI thread, or queues it there from
            // any other thread.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                Close();
            });
        }

        void OpenEditWindow()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                EditPhonebookWindow window = new EditPhonebookWindow();
                window.Owner = this;
                window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                window.ShowDialog();
            });
        }
    }
}
