/*
 * A positioned popup notification with a header and message that closes itself after ten seconds
 * without the mouse over it. Hovering stops the countdown and restores full opacity, and leaving
 * restarts it. On close, the timer is released and the caller's close action receives the window
 * and its screen ID. When a data context is given, clicking the toast passes it to
 * ToastClickedAction and closes the toast.
 */
using Shared.Handlers;
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Threading;

namespace Shared.Views
{
    /// <summary>
    /// Interaction logic for ToastWindow.xaml
    /// </summary>
    public partial class ToastWindow : Window
    {
        /// <summary>
        /// Called from OnClosed with this window and _screenID; it may be null.
        /// </summary>
        private Action<Window,string> _closeAction;
        private string _screenID;


        /// <summary>
        /// Registered under the name "Header" with the default text "Header". The Header property
        /// below wraps it, and MessageTextProperty follows the same pattern.
        /// </summary>
        public static readonly System.Windows.DependencyProperty HeaderTextProperty =
           System.Windows.DependencyProperty.Register("Header", typeof(string), typeof(ToastWindow),
           new System.Windows.FrameworkPropertyMetadata("Header"));


        public static readonly System.Windows.DependencyProperty MessageTextProperty =
          System.Windows.DependencyProperty.Register("Message", typeof(string), typeof(ToastWindow),
          new System.Windows.FrameworkPropertyMetadata("Message"));



        /// <summary>
        /// Created by the first SetTimer call and reused afterward. Its Elapsed event runs on a
        /// thread-pool thread, not the UI thread.
        /// </summary>
        public Timer _timer { get; private set; }
        public Window _owner { get; private set; }


        /// <summary>
        /// Shared body of both constructors. Properties are set and events hooked before
        /// InitializeComponent. The data context, when given, is applied afterward together with
        /// the HandMouse style, which only exists in Resources once InitializeComponent has run.
        /// </summary>
        private void Constructor(string header, string message, double top, double left, double width, double height, string screenID, Action<Window, string> closeAction, object dataContext)
        {
            this.Header = header;
            Message = message;
            _screenID = screenID;
            this.Top = top;
            this.Left = left;
            this.Width = width;
            this.Height = height;

            _closeAction = closeAction;

            this.MouseEnter += ToastMessage_MouseEnter;
            this.MouseLeave += ToastMessage_MouseLeave;
            Loaded += ToastMessage_Loaded;

            InitializeComponent();

            if (dataContext != null)
            {
                DataContext = dataContext;
                Style = Resources["HandMouse"] as Style;
            }
        }

        public ToastWindow(string header, string message, double top, double left, double width, double height, string screenID, Action<Window,string> closeAction)
        {
            Constructor(header, message, top, left, width, height, screenID, closeAction, null);
        }

        public ToastWindow(string header, string message, double top, double left, double width, double height, string screenID, Action<Window, string> closeAction, object dataContext)
        {
            Constructor(header, message, top, left, width, height, screenID, closeAction, dataContext);
        }


        public string Header
        {
            get { return (string)GetValue(HeaderTextProperty); }
            set { SetValue(HeaderTextProperty, value); }
        }

        public string Message
        {
            get { return (string)GetValue(MessageTextProperty); }
            set { SetValue(MessageTextProperty, value); }
        }

        public Action<object> ToastClickedAction { get; set; }

        private void ToastMessage_Loaded(object sender, RoutedEventArgs e)
        {
            Topmost = true;
            // Loading starts the ten-second close countdown through SetLocation.
            SetLocation(_owner);
        }

        private void ToastMessage_MouseLeave(object sender, MouseEventArgs e)
        {
            SetTimer(10);
        }

        private void ToastMessage_MouseEnter(object sender, MouseEventArgs e)
        {
            _timer.Stop();
            Opacity = 1;
        }

        public void SetLocation(Window owner)
        {
            SetTimer(10);
        }

        private void SetTimer(int seconds)
        {
            if (_timer == null)
            {
                // The interval is fixed when the timer is first created, for example 10 seconds
                // gives 10000 ms. Later calls with another value only restart the timer.
                _timer = new Timer(seconds * 1000);
                _timer.Elapsed += _timer_Elapsed;
            }
            // Stopping and then starting resets the countdown to a full interval.
            _timer.Stop();
            _timer.Start();
        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopped first so it cannot fire again while the close is pending. Close is posted to
            // the UI thread because Elapsed arrives on a worker thread.
            _timer.Stop();

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                Close();
            });
        }

        private void Label_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            if (_timer != null)
            {
                // Unhooked and disposed so the timer can no longer call back into this closed
                // window.
                _timer.Elapsed -= _timer_Elapsed;
                _timer.Stop();
                _timer.Dispose();
            }

            if (_closeAction != null)
            {
                // The caller is notified after the timer is released and before the base class
                // raises Closed.
                _closeAction(this, _screenID);
            }

            base.OnClosed(e);
        }

        private void Grid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A click only acts when both a data context and a click action are set; otherwise the
            // toast stays open.
            if (DataContext != null)
            {
                if (ToastClickedAction != null)
                {
                    ToastClickedAction(DataContext);
                    Close();
                }
            }
        }
    }
}
