using System.Windows;
using System.Windows.Controls;
using ViewModels;

namespace Communicator.Views
{
    /// <summary>
    /// Names a custom cell of the overview wall; saved, it goes to the wall cell the window was opened on.
    /// </summary>
    public partial class EditCustomWindow : Window
    {
        public EditCustomWindow(Grid cell)
        {
            InitializeComponent();
            if (DataContext is EditCustomOverviewViewModel viewModel)
            {
                viewModel.Column = Grid.GetColumn(cell);
                viewModel.Row = Grid.GetRow(cell);
                viewModel.CloseWindowAction = Close;
            }
        }
    }
}
