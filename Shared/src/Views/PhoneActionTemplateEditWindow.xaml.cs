/*
 * Modal phone action template editor. Its close is driven by the state templates view model, which
 * receives a close callback as soon as it becomes the DataContext.
 */
using System.Windows;
using ViewModels;

namespace Shared.Views
{
    public partial class PhoneActionTemplateEditWindow : Window
    {
        public PhoneActionTemplateEditWindow()
        {         
            // Subscribing first ensures a DataContext assigned while the XAML loads still triggers
            // the wiring.
            this.DataContextChanged += PhoneActionEditWindow_DataContextChanged;
            InitializeComponent();
        }

        private void PhoneActionEditWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var vm = DataContext as StateTemplatesViewModel;
            if(vm is not null)
            {
                vm.CloseActionWindowAction = CustomClose;
            }
        }

        void CustomClose() => Close();
    }
}
