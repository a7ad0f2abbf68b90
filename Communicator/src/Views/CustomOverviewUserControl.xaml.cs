using System.Windows;
using System.Windows.Controls;
using Communicator.Converters;
using ViewModels;

namespace Communicator.Views
{
    /// <summary>
    /// A custom cell (OverviewCustomViewModel) of the overview wall: its title, and the layout its script draws.
    /// </summary>
    public partial class CustomOverviewUserControl : UserControl
    {
        public CustomOverviewUserControl()
        {
            InitializeComponent();
        }

        private void GridData_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is OverviewCustomViewModel custom && !string.IsNullOrWhiteSpace(custom.Script))
                GenerateGridFromScript.SetupGrid(GridData, custom.Script, custom, false, new SecondsToMinutesStringConverter());
        }
    }
}
