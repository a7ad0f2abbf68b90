/*
 * Adds the phone given to the constructor, by its Extension and at one priority, to every queue
 * picked in lstQueues. Each queue is tried in turn. Queues that fail are listed by DisplayName and
 * the window stays open; otherwise it closes.
 */
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Ioc;
using Models;
using ViewModels.Globals;

namespace Communicator
{
    /// <summary>
    /// Adds a phone as member of the queues the user picks, with the priority given.
    /// </summary>
    public partial class AddToQueueWindow : Window
    {
        private readonly IPhoneItem _phone;

        public AddToQueueWindow(IPhoneItem phone)
        {
            InitializeComponent();
            _phone = phone;
            txtPhone.Text = phone?.DisplayText;
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same 0 to 99 priority rule as the single-number dialog, checked once before
            // any queue is tried.
            if (_phone == null || !int.TryParse(txtPriority.Text, out int priority) || priority < 0 || priority > 99)
            {
                MessageBox.Show(this, "The priority must be a number from 0 to 99.", Title);
                return;
            }
            var phoneControl = SimpleIoc.Default.GetInstance<IGlobalPhoneControl>();
            // ToList runs the adds right here, one AddMemberToQueue call per selected queue, even
            // after an earlier one fails. With no queue selected nothing is called and the window
            // closes.
            var failed = lstQueues.SelectedItems.Cast<QueueElement>()
                .Where(q => !phoneControl.AddMemberToQueue(q.Name, _phone.Extension, priority)).Select(q => q.DisplayName).ToList();
            if (failed.Count > 0)
                MessageBox.Show(this, "Could not add to: " + string.Join(", ", failed), Title);
            else
                Close();
        }
    }
}
