/*
 * Code-behind for the state name and description panel; it only loads its markup.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Shared.Views;

/// <summary>
/// Interaction logic for StatePersonUserControl.xaml
/// </summary>
public partial class StatePersonUserControl : UserControl
{
    public StatePersonUserControl()
    {
        // Creates both text blocks and sets the stateName and txtDescription fields.
        InitializeComponent();
    }
}
