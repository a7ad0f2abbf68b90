/*
 * Code-behind for the state template editor. Whenever its DataContext becomes the template view
 * model, it gives that view model a callback that closes this window. It also gives it one that
 * opens the phone action template editor as a modal child centred on this window.
 */
using System.Windows;
using System.Windows.Controls;
using ViewModels;

namespace Shared.Views
{
    public partial class EditStateTemplateWindow : Window
    {
        public EditStateTemplateWindow()
        {
            // Subscribing before InitializeComponent means a DataContext assigned while the XAML
            // loads still reaches the handler.
            this.DataContextChanged += EditStateTemplateWindow_DataContextChanged;
            InitializeComponent();
        }

        private void EditStateTemplateWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var vm = DataContext as StateTemplatesViewModel;
            if (vm is not null)
            {
                vm.CloseEditStateTemplate = Close;
                vm.OpenPhoneActionEditWindowAction = OpenPhoneActionEditWindow;
            }
        }
        void OpenPhoneActionEditWindow()
        {
            var window = new PhoneActionTemplateEditWindow();
            window.Owner = this;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // ShowDialog blocks until the child closes, so the callback returns only after editing
            // ends.
            window.ShowDialog();
        }

        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            // The first item is picked only when the list has items and nothing is selected yet.
            // An existing bound selection is kept.
            if (comboBox.Items.Count > 0 && comboBox.SelectedIndex == -1)
            {
                comboBox.SelectedIndex = 0;
            }
        }
    }
}
