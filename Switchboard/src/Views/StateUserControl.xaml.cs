/*
 * Formats the two time cells of a state row from their DataContext. A start time shows only hour
 * and minute when it falls on today, and adds day, month and year otherwise. A remaining-time
 * string is shown as given, flagged in a fixed colour when it starts with a minus sign and shown
 * in black otherwise. A null context clears the text.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Switchboard.Views
{
    /// <summary>
    /// Interaction logic for StateUserControl.xaml
    /// </summary>
    public partial class StateUserControl : UserControl
    {
        public StateUserControl()
        {
            InitializeComponent();
        }

        private void TextBlock_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var activetextbox = sender as TextBlock;

            object time = activetextbox != null ? activetextbox.DataContext : null;

            if (time != null)
            {
                // The DataContext is cast directly, so a non-null value must be a DateTime.
                System.DateTime startTime = (System.DateTime)time;
                // Example: a start at 09:05 today shows "09:05", while the same time on an earlier
                // day also shows the day, month and year, separated by colons.
                if (startTime.Date == System.DateTime.Now.Date)
                {
                    activetextbox.Text = startTime.ToString("HH:mm");
                }
                else
                {
                    activetextbox.Text = startTime.ToString("dd:MM:yyyy HH:mm");
                }
            }
            else
            {
                activetextbox.Text = "";
            }
        }

        private void TextBlock_DataContextChanged_Remaining(object sender, DependencyPropertyChangedEventArgs e)
        {
            var activetextbox = sender as TextBlock;

            object time = activetextbox != null ? activetextbox.DataContext : null;

            if (time != null)
            {
                string remaining = (string)time;
                // An empty string has a Count of 0 and takes the black branch, while "-00:12"
                // takes the flagged one.
                if (remaining.Count() > 0 && remaining[0] == '-')
                {
                    activetextbox.Text = remaining;
                    // Both branches set Foreground, so a cell whose value stops being negative
                    // loses the flag when its context changes.
                    activetextbox.Foreground = (SolidColorBrush)(new BrushConverter().ConvertFrom("#D50000"));
                }
                else
                {
                    activetextbox.Text = remaining;
                    activetextbox.Foreground = System.Windows.Media.Brushes.Black;
                }

            }
            else
            {
                activetextbox.Text = "";
            }
        }

    }
}
