/*
 * Code-behind for the round state icon; it only loads its markup.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Shared.Views;

/// <summary>
/// Lógica de interacción para StatePersonIconUserControl.xaml
/// </summary>
public partial class StatePersonIconUserControl : UserControl
{
    public StatePersonIconUserControl()
    {
        // Builds the markup and sets the ellipse field; without this call the control shows
        // nothing.
        InitializeComponent();
    }
}
