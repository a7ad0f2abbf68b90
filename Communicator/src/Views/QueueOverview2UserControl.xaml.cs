/*
 * Whenever its DataContext becomes an OverviewQueue, gives that queue a callback. The callback
 * opens SpecificQueueSettingsWindow as a modal dialog centred on the window that holds this
 * control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Models;

namespace Communicator.Views
{
    /// <summary>
    /// The advanced view of a queue cell (an OverviewQueue) on the overview wall: its callers waiting and its agents.
    /// </summary>
    public partial class QueueOverview2UserControl : UserControl, Interfaces.IQueueOverviewControl
    {
        public QueueOverview2UserControl()
        {
            // Subscribed before InitializeComponent, so a DataContext set during initialization is
            // also caught.
            DataContextChanged += QueueOverview2UserControl_DataContextChanged;
            InitializeComponent();
        }

        private void QueueOverview2UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is OverviewQueue queue)
                queue.OpenQueueSpecificWindow = OpenQueueSpecificWindow;
        }

        private void OpenQueueSpecificWindow()
        {
            // BeginInvoke puts the dialog on the control's dispatcher queue, so the callback
            // returns at once, and the modal loop starts later on the UI thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var specificWindow = new SpecificQueueSettingsWindow
                {
                    Owner = Window.GetWindow(this),
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                specificWindow.ShowDialog();
            }));
        }
    }
}
