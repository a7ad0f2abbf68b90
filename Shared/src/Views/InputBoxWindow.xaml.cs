/*
 * Modal text prompt. ShowInputBox builds the window centred on its owner and waits for it to
 * close. It returns the typed text only if the accept button ended the dialog, and null otherwise.
 * The accept button refuses blank or whitespace-only input, so text returned through it is never
 * blank.
 */
using System.Windows;

namespace Shared.Views
{
    public partial class InputBoxWindow : Window
    {
        public string HeaderText { get; set; }
        public string LabelText { get; set; }

        public string InputText { get; set; }

        public InputBoxWindow(string headerText, string labelText, string defaultValue)
        {
            HeaderText = headerText;
            LabelText = labelText;
            InputText = defaultValue;

            InitializeComponent();
        }

        public static string ShowInputBox(Window owner, string title, string labelText, string defaultValue)
        {
            var inputBox = new InputBoxWindow(title, labelText, defaultValue)
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = owner
            };
            inputBox.ShowDialog();

            // Any result other than true, including a window closed without pressing a button,
            // yields null.
            if (inputBox.DialogResult.HasValue && inputBox.DialogResult.Value)
            {
                return inputBox.InputText;
            }


            return null;
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(InputText))
            {
                // Setting DialogResult on a window shown with ShowDialog also closes it, so no
                // explicit Close is needed here.
                DialogResult = true;
            }
            else
            {
                MessageBox.Show("Cannot empty");
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Focusing and selecting the default text lets the first keystroke replace it.
            this.txtInput.Focus();
            this.txtInput.SelectAll();
        }
    }
}
