/*
 * Hosts the settings view model. Whenever a SettingsViewModel becomes the DataContext, the window
 * loads its data and hands it callbacks for closing and for opening a modal hotkey editor. On
 * load, it copies the model's hotkey flag into the shared employee settings. Both callbacks go
 * through the UI dispatcher, so the view model may call them from any thread.
 */
using System.Windows;
using GalaSoft.MvvmLight.Threading;
using Shared.Views.Settings;
using ViewModels;
using Models.Settings;

namespace Switchboard.Views;

/// <summary>
/// Interaction logic for SettingsWindow.xaml
/// </summary>
public partial class SettingsWindow : Window
{
    #region Private Members

    private SettingsViewModel viewModel;

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor 
    /// </summary>
    public SettingsWindow()
    {
        // Subscribed before InitializeComponent so that a DataContext assigned in XAML during
        // initialisation is still handled.
        DataContextChanged += SwitchboardSettingsWindow_DataContextChanged;
        InitializeComponent();
    }

    #endregion

    #region Private Methods


    private void SwitchboardSettingsWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        viewModel = DataContext as SettingsViewModel;

        if (viewModel != null)
        {
            viewModel.LoadData();
            viewModel.CloseWindowAction = () => CustomClose();
            viewModel.OpenHotkeyWindowAction = (key) => OpenHotkeyWindow(key);
        }
    }

    private void OpenHotkeyWindow(Hotkey key)
    {
        DispatcherHelper.CheckBeginInvokeOnUI(() =>
        {
            var hotkeywindow = new HotkeyWindow(key);
            hotkeywindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            hotkeywindow.Owner = this;
            hotkeywindow.ShowDialog();
        });
    }

    private void CustomClose()
    {
        DispatcherHelper.CheckBeginInvokeOnUI(() =>
        {
            Close();
        });
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // Needs viewModel to have been set by the DataContext handler first; otherwise this
        // dereference throws a NullReferenceException.
        viewModel.GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.UseHotkeys = viewModel.UseHotkeys;
    }

    #endregion
}
