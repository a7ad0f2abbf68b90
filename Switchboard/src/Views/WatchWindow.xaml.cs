/*
 * Connects a WatchViewModel to this window. The model receives actions to open a modal watch
 * editor and to close the window, both marshalled to the UI thread, and pressing Delete in the
 * grid runs the model's delete command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Threading;
using ViewModels.Switchboard;

namespace Switchboard.Views;

/// <summary>
/// Interaction logic for WatchWindow.xaml
/// </summary>
public partial class WatchWindow
{
    #region Constructors

    /// <summary>
    /// Constructor 
    /// </summary>
    public WatchWindow()
    {
        // Hooked up before InitializeComponent so that a DataContext set in XAML is caught too.
        DataContextChanged += WatchWindow_DataContextChanged;
        InitializeComponent();
    }

    #endregion

    #region Private Methods

    private void WatchWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (DataContext is WatchViewModel viewModel)
        {
            viewModel.OpenEditWindowAction = () => OpenEditWindow();
            viewModel.CloseWindowAction = () => CloseWindow();
            
        }
    }

    private void CloseWindow()
    {
        DispatcherHelper.CheckBeginInvokeOnUI(() =>
        {
            Close();
        });
    }

    private void OpenEditWindow()
    {
        DispatcherHelper.CheckBeginInvokeOnUI(() =>
        {
            var window = new EditWatchWindow(true);
            window.Owner = this;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowDialog();
        });
    }

    /// <summary>
    /// Acts on key release, and only when a row is selected. CanExecute is checked first so a
    /// disabled command is never run, and the command gets a null parameter, so nothing about the
    /// row is passed from here.
    /// </summary>
    private void DataGrid_PreviewKeyUp(object sender, KeyEventArgs e)
    {
        var grid = sender as DataGrid;
        if (e.Key == Key.Delete && grid.SelectedItem != null)
        {
            var viewmodel = DataContext as WatchViewModel;
            if (viewmodel != null) 
                if(viewmodel.DeleteCommand.CanExecute(null))
                    viewmodel.DeleteCommand.Execute(null);
        }
    }

    #endregion
}
