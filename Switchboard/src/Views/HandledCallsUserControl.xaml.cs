/*
 * Code-behind that only loads the control's XAML layout, a single empty grid, with no logic of its
 * own.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Threading;


namespace Switchboard.Views
{
    public partial class HandledCallsUserControl : UserControl
    {

        public HandledCallsUserControl()
        {
            InitializeComponent();
        }


    }
}
