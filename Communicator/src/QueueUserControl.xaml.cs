/*
 * A Border-based control with two header visibility dependency properties. It hands mouse wheel
 * scrolling from an inner tree view up to that tree view's parent, so an enclosing container
 * scrolls instead of the tree. It also sets rendering hints on itself when it initializes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ViewModels;
using Helpers;

namespace Communicator
{
    /// <summary>
    /// Interaction logic for QueueUserControl.xaml
    /// </summary>
    public partial class QueueUserControl : Border
    {
        /// <summary>
        /// The property is registered under the name "HeaderVisibility", not the field's name, so
        /// XAML bindings must use "HeaderVisibility". It defaults to Collapsed.
        /// </summary>
        public static readonly DependencyProperty HeaderVisibleProperty = System.Windows.DependencyProperty.Register(
        "HeaderVisibility", typeof(Visibility), typeof(QueueUserControl), new System.Windows.FrameworkPropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// It defaults to Visible, the opposite of HeaderVisibility's default. The two values are
        /// stored separately, and nothing in this class keeps them inverse once either is set.
        /// </summary>
        public static readonly DependencyProperty HeaderVisibilityInverseProperty = System.Windows.DependencyProperty.Register(
        "HeaderVisibilityInverse", typeof(Visibility), typeof(QueueUserControl), new System.Windows.FrameworkPropertyMetadata(Visibility.Visible));

        public QueueUserControl()
        {
            InitializeComponent();    
        }

        public Visibility HeaderVisibility
        {
            get
            {
                return (Visibility)GetValue(HeaderVisibleProperty);
            }
            set { SetValue(HeaderVisibleProperty, value); }
        }

        public Visibility HeaderVisibilityInverse
        {
            get
            {
                return (Visibility)GetValue(HeaderVisibilityInverseProperty);
            }
            set { SetValue(HeaderVisibilityInverseProperty, value); }
        }

        private void me_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Pass mousewheel scrolling from the treeview on to its parent element
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                if (!e.Handled)
                {
                    // Marking the original event handled stops the tree view from scrolling
                    // itself. A fresh MouseWheelEventArgs carrying the same delta is then raised
                    // on the parent.
                    e.Handled = true;
                    MouseWheelEventArgs eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                    eventArg.RoutedEvent = MouseWheelEvent;
                    eventArg.Source = sender;
                    // The sender is cast to Control. If the sender is not a Control, or its
                    // logical parent is not a UIElement, an exception results and the catch below
                    // logs it.
                    UIElement parent = ((Control)sender).Parent as UIElement;
                    parent.RaiseEvent(eventArg);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "TreeView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)");
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            // These hints are set before base.OnInitialized, so they are in place when the base
            // class raises Initialized.
            RenderOptions.SetEdgeMode(this, EdgeMode.Unspecified);
            RenderOptions.SetClearTypeHint(this, ClearTypeHint.Enabled);
            RenderOptions.SetCachingHint(this, CachingHint.Cache);
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.LowQuality);
            base.OnInitialized(e);
        }
    }
}
