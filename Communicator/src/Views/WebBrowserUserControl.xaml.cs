/*
 * Shows an in-program web browser panel beside the main window's content, widening the window when
 * it opens and narrowing it when it closes. URLs arrive from two places: an
 * OpenUrlViewInProgramMessage on the default messenger, and the view model's
 * OpenUrlInProgramAction, set whenever the DataContext changes. A close button or the main window
 * closing collapses the panel.
 */
using GalaSoft.MvvmLight.Messaging;
using ViewModels;
using ViewModels.Messages;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for WebBrowserUserControl.xaml
    /// </summary>
    public partial class WebBrowserUserControl : UserControl
    {
        public WebBrowserUserControl()
        {
            DataContextChanged += WebBrowserUserControl_DataContextChanged;

            Loaded += WebBrowserUserControl_Loaded;

            InitializeComponent();

            Messenger.Default.Register<OpenUrlViewInProgramMessage>(this, message =>
            OpenUrlInWebbrowser(message.Url));


        }

        private void WebBrowserUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can run more than once, and each time it adds another Closing subscription on
            // the main window.
            GetParentWindow().Closing += WebBrowserUserControl_Closing;
        }

        private void WebBrowserUserControl_Closing(object sender, CancelEventArgs e)
        {
            CustomClose();
        }

        private void WebBrowserUserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            MainWindowViewModel? viewmodel = DataContext as MainWindowViewModel;
            if (viewmodel != null)
            {
                viewmodel.OpenUrlInProgramAction = OpenUrlInWebbrowser;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            CustomClose();
        }

        private void OpenUrlInWebbrowser(string url)
        {
            // Messages and actions may come from other threads, so navigation is moved onto the UI
            // thread.
            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                try
                {
                    Webbrowser.Navigate(url);
                    if (Visibility == Visibility.Collapsed)
                    {
                        Visibility = Visibility.Visible;
                        // A collapsed browser may have no width yet, so 300 is added instead.
                        // MinWidth is raised to 520 while the panel shows.
                        GetParentWindow().Width += Webbrowser.ActualWidth != 0 ? Webbrowser.ActualWidth : 300;
                        GetParentWindow().MinWidth = 520;
                    }
                }
                catch (Exception ex)
                {
                    Helpers.Logger.LogError(ex, $"OpenUrlInWebbrowser({url})");
                }
            });
        }
        MainWindow GetParentWindow()
        {
            return FindAnchestor<MainWindow>(Parent);
        }
        /// <summary>
        /// Walks visual parents from the given element and returns the first T, or null.
        /// </summary>
        private static T FindAnchestor<T>(DependencyObject current) where T : DependencyObject
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }

        void CustomClose()
        {
            if(Visibility == Visibility.Visible)
            {
                Visibility = Visibility.Collapsed;
                // MinWidth is lowered before Width shrinks, so the narrower width is allowed.
                // Clearing Source unloads the page.
                GetParentWindow().MinWidth = 200;
                GetParentWindow().Width -= Webbrowser.ActualWidth;
                Webbrowser.Source = null;
            }
        }
    }
}
