/*
 * Opens the message templates dialog on request from the switchboard view model. If the
 * DataContext is already a SwitchboardViewModel when the constructor runs, the view model is given
 * a callback that shows the templates window modally on the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ViewModels;
using GalaSoft.MvvmLight.Threading;

namespace Switchboard.Views
{
    /// <summary>
    /// Interaction logic for SendMessageUserControl.xaml
    /// </summary>
    public partial class SendMessageUserControl : UserControl
    {
        public SendMessageUserControl()
        {
            InitializeComponent();
            SwitchboardViewModel viewmodel = this.DataContext as SwitchboardViewModel;

            // When the DataContext is not yet a SwitchboardViewModel, no callback is assigned.
            if (viewmodel != null)
            {
                viewmodel.OpenTemplatesWindowAction = new Action(() => OpenTemplatesWindow());
            }

        }

        public void OpenTemplatesWindow()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                TemplatesWindow window = new TemplatesWindow();
                window.ShowDialog();

            });
        }
    }
}
