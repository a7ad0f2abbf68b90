/*
 * Lets a MessageTemplatesViewModel open the template editor as a modal dialog. When the
 * DataContext becomes that view model, the control stores a delegate in it, and calling the
 * delegate builds an EditTemplateWindow on the UI thread. Before showing it, the code walks up the
 * Parent chain to find a Window to act as owner.
 */
using GalaSoft.MvvmLight.Threading;
using System;
using System.Runtime.CompilerServices;
using Switchboard.Views;
using System.Windows;
using System.Windows.Controls;
using ViewModels.Switchboard;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for SettingsMessageUserControl.xaml
    /// </summary>
    public partial class SettingsMessageUserControl : UserControl
    {
        public SettingsMessageUserControl()
        {
            // Subscribing before InitializeComponent means a DataContext assigned while the XAML
            // loads still reaches the handler.
            this.DataContextChanged += TemplatesWindow_DataContextChanged;
            InitializeComponent();
        }

        /// <summary>
        /// Callback for changed window DataContext.
        /// Registers OpenEditTemplateWindow action in the ViewModel.
        /// </summary>
        private void TemplatesWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext is MessageTemplatesViewModel viewModel)
            {
                viewModel.OpenEditWindowAction = () => OpenEditTemplateWindow();
            }
        }

        private void OpenEditTemplateWindow()
        {
            // Runs the work on the UI dispatcher, because WPF windows must be created and shown on
            // that thread.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                var window = new EditTemplateWindow();
                object parent = this.Parent;
                int parentCounter = 0;
                bool foundParent = parent is Window;

                // Need to go up the tree to find correct parent
                try
                {
                    // The cap of 100 steps ends the walk even if no Window is ever reached.
                    while (foundParent == false && parentCounter < 100)
                    {
                        Type type = parent.GetType();
                        // If an ancestor is null or has no public Parent property, this throws,
                        // and the catch leaves the dialog without an owner.
                        parent = type.GetProperty("Parent").GetValue(parent);

                        parentCounter++;
                        if (parent is Window)
                        {
                            foundParent = true;
                        }
                    }
                }
                catch (Exception)
                {
                    foundParent = false;
                }

                // Without a found owner, the dialog opens with its default startup position.
                if (foundParent)
                {
                    window.Owner = parent as Window;
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }

                window.ShowDialog();
            });
        }
    }
}
