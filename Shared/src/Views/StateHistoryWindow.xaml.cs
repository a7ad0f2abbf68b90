/*
 * History window for contact states. When its DataContext becomes the history view model, it
 * passes on the contact given to the constructor, but only if that contact is an employee, and
 * refreshes at once. Once loaded, the window fits its width to its content. Each grid that loads
 * gets a stack of translucent overlay rectangles.
 */
using System.Windows;
using System.Windows.Controls;
using ViewModels;
using Models;
using System.Windows.Shapes;
using System.Windows.Media;

namespace Shared.Views
{
    public partial class StateHistoryWindow : Window
    {
        private StateHistoryViewModel ViewModel { get; set; }
        private IContactNode Contact { get; set; }

        public StateHistoryWindow()
        {
            this.Loaded += StateHistoryWindow_Loaded;
            this.DataContextChanged += StateHistoryWindow_DataContextChanged;
            InitializeComponent();
        }

        public StateHistoryWindow(IContactNode contact)
        {
            Contact = contact;
            this.Loaded += StateHistoryWindow_Loaded;
            // Contact is stored before InitializeComponent, so a DataContext set while the XAML
            // loads already sees it.
            this.DataContextChanged += StateHistoryWindow_DataContextChanged;
            InitializeComponent();
        }

        private void StateHistoryWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext is StateHistoryViewModel)
            {
                ViewModel = this.DataContext as StateHistoryViewModel;
                // A null contact and a non-employee contact both become null, so the refresh runs
                // with no selected employee. The parameterless constructor always takes this path.
                ViewModel.SelectedContact = Contact == null ? null : Contact.IsEmployee ? Contact as EmployeeElement : null;
                ViewModel.RefreshCommand.Execute(null);
            }
        }

        private void StateHistoryWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Width-only sizing fits the window to its columns while leaving its height as set.
            this.SizeToContent = SizeToContent.Width;
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            ViewModel.UpdateSelectAllValue();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = sender as Grid;

            // Twenty top-aligned rectangles in row 1 have heights 0 to 19. Pixel row 0 lies under
            // 19 of them and pixel row 18 under one, while height 0 draws nothing. Stacking the
            // same translucent fill this way gives a band that fades from the top down.
            for (int i = 0; i < 20; i++)
            {
                var rect = new Rectangle
                {
                    Height = i,
                    Width = grid.ActualWidth,
                    Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#26FFFFFF"),
                    VerticalAlignment = VerticalAlignment.Top,
                    IsHitTestVisible = false
                };
                Grid.SetRow(rect, 1);
                grid.Children.Add(rect);
            }
        }
    }
}
