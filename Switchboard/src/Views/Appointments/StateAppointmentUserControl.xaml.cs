/*
 * Code-behind for a user control with no logic of its own; all of its behaviour comes from its
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Switchboard.Views.Appointments;

/// <summary>
/// Interaction logic for StateAppointmentUserControl.xaml
/// </summary>
public partial class StateAppointmentUserControl : UserControl
{
    #region Constructors

    /// <summary>
    /// Constructor 
    /// </summary>
    public StateAppointmentUserControl()
    {
        InitializeComponent();
    }

    #endregion
}
