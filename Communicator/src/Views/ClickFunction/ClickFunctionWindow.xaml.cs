using System.Windows;
using GalaSoft.MvvmLight.Threading;
using ViewModels;

namespace Communicator.Views.ClickFunction
{
    /// <summary>
    /// The CPR numbers taken from calls (ClickFunctionViewModel): click hands one to the practice
    /// program, delete drops it. Its place is kept in the click-function settings; locked, it cannot be moved or resized.
    /// </summary>
    public partial class ClickFunctionWindow : Window
    {
        public ClickFunctionWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is not ClickFunctionViewModel viewModel)
                return;
            viewModel.FocusWindowAction = () => DispatcherHelper.CheckBeginInvokeOnUI(() => Activate());
            viewModel.CloseWindowAction = () => DispatcherHelper.CheckBeginInvokeOnUI(Close);
            if (viewModel.Settings.Position.Width.HasValue)
                MainWindow.SetWindowFromSettings(this, viewModel.Settings.Position);
            if (viewModel.Locked)
                ResizeMode = ResizeMode.NoResize;
            viewModel.PropertyChanged += (s, args) =>
            {
                if (args.PropertyName == nameof(ClickFunctionViewModel.Locked))
                    ResizeMode = viewModel.Locked ? ResizeMode.NoResize : ResizeMode.CanResize;
            };
        }
    }
}
