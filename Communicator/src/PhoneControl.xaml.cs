/*
 * Provides a phone panel that carries the contact type it serves as a bindable dependency property
 * and tunes its rendering options once it is initialized.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Communicator.Views;
using ViewModels;
using Helpers;

namespace Communicator
{
    /// <summary>
    /// Interaction logic for PhoneControl.xaml
    /// </summary>
    public partial class PhoneControl : UserControl
    {

        #region Dependency Properties

        /// <summary>
        /// Registered under the name ContactTypePhoneProp, so bindings use that name. The default
        /// is Commoner until a value is set.
        /// </summary>
        public static readonly DependencyProperty ContactType =
         DependencyProperty.Register("ContactTypePhoneProp", typeof(EnumContactType), typeof(PhoneControl), new FrameworkPropertyMetadata(EnumContactType.Commoner));

        #endregion

        #region Public Properties

        public EnumContactType ContactTypePhoneProp
        {
            get { return (EnumContactType)GetValue(ContactType); }
            set { SetValue(ContactType, value); }
        }

        #endregion



        public PhoneControl()
        {
            InitializeComponent();

        }

        protected override void OnInitialized(EventArgs e)
        {
            // These options are set before base.OnInitialized, so they are in place before the
            // Initialized event fires.
            RenderOptions.SetEdgeMode(this, EdgeMode.Unspecified);
            RenderOptions.SetClearTypeHint(this, ClearTypeHint.Enabled);
            RenderOptions.SetCachingHint(this, CachingHint.Cache);
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.LowQuality);

            base.OnInitialized(e);
        }

    }
}
