/*
 * Modal phone action editor whose closing is driven by the schedule view model. Once the
 * DataContext becomes that view model, the view model receives a callback that closes this window.
 */
using System.Windows;
using ViewModels;

namespace Shared.Views
{
    public partial class PhoneActionEditWindow : Window
    {
        public PhoneActionEditWindow()
        {         
            // Hooked before InitializeComponent so a DataContext set during XAML loading is still
            // seen.
            this.DataContextChanged += PhoneActionEditWindow_DataContextChanged;
            InitializeComponent();
        }

        private void PhoneActionEditWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var vm = DataContext as PhoneAndStateScheduleViewModel;
            if(vm is not null)
            {
                vm.CloseActionWindowAction = CustomClose;
            }
        }

        void CustomClose() => Close();
    }
}
