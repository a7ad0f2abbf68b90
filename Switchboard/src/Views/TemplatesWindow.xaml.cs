/*
 * When a MessageTemplatesViewModel becomes the DataContext, it is wired to two window actions:
 * opening a modal template editor owned by this window, and closing this window. Both run through
 * the UI dispatcher.
 */
using System.Windows;
using GalaSoft.MvvmLight.Threading;
using ViewModels.Switchboard;

namespace Switchboard.Views;

/// <summary>
/// Interaction logic for TemplatesWindow.xaml
/// </summary>
public partial class TemplatesWindow
{
    #region Constructors

    /// <summary>
    /// Constructor 
    /// </summary>
    public TemplatesWindow()
    {
        // Attached before InitializeComponent so that a DataContext set by the XAML also triggers
        // the wiring.
        DataContextChanged += new DependencyPropertyChangedEventHandler(TemplatesWindow_DataContextChanged);
        InitializeComponent();
    }

    private void TemplatesWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (DataContext is MessageTemplatesViewModel viewModel)
        {
            viewModel.OpenEditWindowAction = () => OpenEditTemplateWindow();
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

    private void OpenEditTemplateWindow()
    {
        DispatcherHelper.CheckBeginInvokeOnUI(() =>
        {
            var window = new EditTemplateWindow();
            window.Owner = this;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // ShowDialog blocks inside the dispatched callback until the editor closes, and
            // setting the owner keeps the editor centred above this window.
            window.ShowDialog();
        });
    }

    #endregion
}
