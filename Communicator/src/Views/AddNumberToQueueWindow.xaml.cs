/*
 * Checks the number and priority typed into the dialog, then adds the number as a member of the
 * queue given to the constructor, using the IGlobalPhoneControl from SimpleIoc. The window closes
 * only when the add succeeds.
 */
using System.Windows;
using GalaSoft.MvvmLight.Ioc;
using Models;
using ViewModels.Globals;

namespace Communicator
{
    /// <summary>
    /// Adds a number the user types as member of one queue.
    /// </summary>
    public partial class AddNumberToQueueWindow : Window
    {
        private readonly QueueElement _queue;

        public AddNumberToQueueWindow(QueueElement queue)
        {
            InitializeComponent();
            _queue = queue;
            // With a null queue the field stays empty, and Add then refuses with the validation
            // message.
            txtQueue.Text = queue?.DisplayName;
            txtNumber.Focus();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            var phoneControl = SimpleIoc.Default.GetInstance<IGlobalPhoneControl>();
            // The cleaned number is used both for the check and for the add, so the queue receives
            // exactly the string that passed IsNumberValid.
            string number = phoneControl.TrimAndRemoveSpaces(txtNumber.Text ?? "");
            // The priority must parse as a whole number from 0 to 99. For example, "5" passes,
            // while "100" or "-1" is refused.
            if (_queue == null || !phoneControl.IsNumberValid(number) || !int.TryParse(txtPriority.Text, out int priority) || priority < 0 || priority > 99)
            {
                MessageBox.Show(this, "Type a valid number and a priority from 0 to 99.", Title);
                return;
            }
            if (phoneControl.AddMemberToQueue(_queue.Name, number, priority))
                Close();
            else
                MessageBox.Show(this, "Could not add the number to the queue.", Title);
        }
    }
}
