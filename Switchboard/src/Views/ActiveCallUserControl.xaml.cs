/*
 * Code-behind that only builds the control's XAML layout, a grid holding one list view named
 * TalkItemListView, with no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Threading;

namespace Switchboard.Views
{
    /// <summary>
    /// Interaction logic for ActiveCallUserControl.xaml
    /// </summary>
    public partial class ActiveCallUserControl : UserControl
    {
        
        public ActiveCallUserControl()
        {
            InitializeComponent();
        }
    }
}
