/*
 * Dials a number typed into the text box. On Return or Enter the text loses its plus signs,
 * hyphens and spaces, and if what remains is all digits it is passed to the
 * SwitchboardViewModel's MakeCall.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModels;

namespace Switchboard.Views
{
    /// <summary>
    /// Interaction logic for PhoneCommandUserControl.xaml
    /// </summary>
    public partial class PhoneCommandUserControl : UserControl
    {
        public PhoneCommandUserControl()
        {
            InitializeComponent();
        }

        private void TextBox_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Key.Return and Key.Enter share one value, so both tests match the same key.
            if (e.Key == Key.Return || e.Key == Key.Enter)
            {
                TextBox txtBox = sender as TextBox;
                string phonenumber = txtBox.Text;
                phonenumber = phonenumber.Replace("+", "");
                phonenumber = phonenumber.Replace("-", "");
                phonenumber = phonenumber.Replace(" ", "");
                // Example: "+31 20-123" becomes "3120123", which is dialled. Text containing letters
                // is not, and nothing happens.
                if (phonenumber.Length > 0 && phonenumber.All(char.IsDigit))
                {
                    SwitchboardViewModel viewmodel = this.DataContext as SwitchboardViewModel;
                    viewmodel.MakeCall(phonenumber);

                }
            }
        }

    }
}
