/*
 * Picks the control's style from its data. When the DataContext changes, a contact node gets the
 * ContactStyle resource and a phone item gets PhoneStyle. The handler is attached before
 * InitializeComponent, so a DataContext set while the XAML loads is also styled.
 */
using System.Windows;
using System.Windows.Controls;
using Models;

namespace Switchboard.Views
{
    /// <summary>
    /// Interaction logic for ImageStatusUserControl.xaml
    /// </summary>
    public partial class ImageStatusUserControl : UserControl
    {
        public ImageStatusUserControl()
        {
            DataContextChanged += ImageStatusUserControl_DataContextChanged;
            InitializeComponent();
        }

        void ImageStatusUserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Contact is tested first, so an object that is both types gets ContactStyle. Any
            // other type leaves the current style unchanged.
            if (this.DataContext is IContactNode)
            {
                Style contactStyle = this.FindResource("ContactStyle") as Style;
                userControl.Style = contactStyle;
            }
            else if (this.DataContext is IPhoneItem)
            {
                Style phoneStyle = this.FindResource("PhoneStyle") as Style;
                userControl.Style = phoneStyle;
            }
        }
    }
}
