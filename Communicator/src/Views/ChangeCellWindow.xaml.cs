/*
 * When loaded, shows the current column and row span of a wall cell. On OK it passes the new spans
 * to the OverviewWindow given to the constructor, which changes the cell. DataContext must be set
 * to the cell's Grid before the window loads, or both handlers do nothing.
 */
using System.Windows;
using System.Windows.Controls;
using Communicator.Windows;

namespace Communicator.Views
{
    /// <summary>
    /// Sets how many columns and rows a cell (the DataContext, a Grid of the overview wall) spans.
    /// </summary>
    public partial class ChangeCellWindow : Window
    {
        private readonly OverviewWindow _overviewWindow;

        public ChangeCellWindow(OverviewWindow overviewWindow)
        {
            InitializeComponent();
            _overviewWindow = overviewWindow;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is Grid cell)
            {
                // These come from the Grid's attached properties, which read as 1 when never set.
                txtColumnSpan.Text = Grid.GetColumnSpan(cell).ToString();
                txtRowSpan.Text = Grid.GetRowSpan(cell).ToString();
            }
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is not Grid cell)
                return;
            // Both spans must be whole numbers of at least 1; no upper bound is checked here.
            if (!int.TryParse(txtColumnSpan.Text, out int columnSpan) || !int.TryParse(txtRowSpan.Text, out int rowSpan) || columnSpan < 1 || rowSpan < 1)
            {
                MessageBox.Show(this, "Columns and rows must be whole numbers of 1 or more.", Title);
                return;
            }
            _overviewWindow.UpdateCell(cell, columnSpan, rowSpan, true);
            // Set only after UpdateCell returns, and setting it closes the dialog, so ShowDialog
            // returns true once the change is applied.
            DialogResult = true;
        }
    }
}
