/*
 * Shows call logs in four tabbed list views and loads them page by page from a
 * CallHistoryViewModel. The data-context handler captures the view model, and the Loaded handler
 * then requests the first page. After that, each time the user scrolls any of the lists to its
 * bottom, one more page is fetched.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ViewModels;
using Helpers;
using GalaSoft.MvvmLight.Threading;

namespace Switchboard.Views
{
    /// <summary>
    /// Interaction logic for CallLogUserControl.xaml
    /// </summary>

    public partial class CallLogUserControl : UserControl
    {
        /// <summary>
        /// Set only when the data context is a CallHistoryViewModel and null before that, so scroll
        /// loading is skipped until then.
        /// </summary>
        CallHistoryViewModel ViewModel;

        public CallLogUserControl()
        {
            // Subscribed before InitializeComponent so that a data context assigned while the XAML
            // loads is still captured.
            this.DataContextChanged += CallLogUserControl_DataContextChanged;
            InitializeComponent();
            this.Loaded += CallLogUserControl_Loaded;
        }


       
        void CallLogUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Depends on ViewModel having been set by the data-context handler before the control
            // is loaded.
            ViewModel.GetCallLogNew("LogNew - ContactChanged");
        }

        private void MyListView_Loaded(object sender, RoutedEventArgs e)
        {
            ListView lv = sender as ListView;
            if (lv.HasItems)
            {
                DependencyObject target = VisualTreeHelper.GetChild((DependencyObject)lv, 0);
                if (target == null) return;

                // Expects the list view's first visual child to be a decorator whose child is the
                // scroll viewer.
                ScrollViewer scrollViewer = (target as Decorator)?.Child as ScrollViewer;
                scrollViewer.ScrollChanged -= ScrollViewer_ScrollChanged;
                scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged; ;
            }
        }

        void CallLogUserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext != null && this.DataContext is CallHistoryViewModel)
            {
                ViewModel = this.DataContext as CallHistoryViewModel;
            }
        }

        void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // This handler is attached to each list's scroll viewer, or to a ListView, so sender is
            // either the scroll viewer or the list whose scroll position changed.
            ScrollViewer scrollViewer = sender as ScrollViewer;
            if (scrollViewer == null)
            {
                ListView lv = sender as ListView;
                DependencyObject target = VisualTreeHelper.GetChild((DependencyObject)lv, 0);
                if (target == null) return;

                scrollViewer = (target as Decorator)?.Child as ScrollViewer;
            }

            //Ignore the initialization call
            if (scrollViewer.VerticalOffset == 0 && scrollViewer.ScrollableHeight == 0) return;

            // Allows a tolerance of one unit below the bottom: with ScrollableHeight 500, an
            // offset of 499.5 already loads more.
            if (scrollViewer.VerticalOffset >= scrollViewer.ScrollableHeight - 1) //End of scroll
            {
                if (ViewModel != null)
                {
                        ViewModel.GetMoreCallLog();
                }
            }
        }
    }
}
