/*
 * Code-behind for the participants view that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Switchboard.Views
{
    public partial class ParticipantsUserControl : UserControl
    {
        public ParticipantsUserControl()
        {
            InitializeComponent();
        }
    }
}
