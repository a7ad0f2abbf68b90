/*
 * Code-behind for a StackPanel-based control that only loads its XAML content when constructed.
 */
using System.Windows.Controls;

namespace Communicator.Views;

/// <summary>
/// Interaction logic for ConfrenceUserControl.xaml
/// </summary>
public partial class ConfrenceUserControl : StackPanel
{
    #region Constructors
    public ConfrenceUserControl()
    {
        this.InitializeComponent();
    }
    #endregion Constructors
}
