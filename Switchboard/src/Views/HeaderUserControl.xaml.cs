/*
 * Reusable header panel with two bindable dependency properties: HeaderText, empty by default, and
 * ContentAreaControl, null by default, which holds the content shown beneath the header.
 */
using System.Windows;
using System.Windows.Controls;

namespace Switchboard.Views
{
    /// <summary>
    /// Interaction logic for HeaderUserControl.xaml
    /// </summary>
    public partial class HeaderUserControl : UserControl
    {
        /// <summary>
        /// XAML bindings set values through SetValue and bypass the CLR wrappers below, so those
        /// wrappers must hold no extra logic.
        /// </summary>
        public static readonly DependencyProperty HeaderTextProperty =
            DependencyProperty.Register("HeaderText", typeof(string), typeof(HeaderUserControl), new FrameworkPropertyMetadata(""));
        public static readonly DependencyProperty ContentAreaControlProperty =
            DependencyProperty.Register("ContentAreaControl", typeof(object), typeof(HeaderUserControl), new FrameworkPropertyMetadata(null));

        public string HeaderText
        {
            get { return (string)GetValue(HeaderTextProperty); }
            set { SetValue(HeaderTextProperty, value); }
        }
        public object ContentAreaControl
        {
            get { return GetValue(ContentAreaControlProperty); }
            set { SetValue(ContentAreaControlProperty, value); }
        }

        public HeaderUserControl()
        {
            InitializeComponent();
        }
    }
}
