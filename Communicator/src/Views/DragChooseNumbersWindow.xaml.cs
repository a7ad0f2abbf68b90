/*
 * Adds each phone picked in lstPhones to the queue of the QueueAgentsGroup given to the
 * constructor, always at priority 0. Phones that fail are listed by DisplayText and the window
 * stays open. Without a group, Add just closes the window.
 */
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Ioc;
using Models;
using ViewModels.Globals;

namespace Communicator.Views
{
    /// <summary>
    /// A contact (the DataContext) was dropped on a queue's agents: the user picks which of its
    /// phones join the queue.
    /// </summary>
    public partial class DragChooseNumbersWindow : Window
    {
        private readonly QueueAgentsGroup _agentsGroup;

        public DragChooseNumbersWindow(QueueAgentsGroup agentsGroup)
        {
            InitializeComponent();
            _agentsGroup = agentsGroup;
            // Queue is read here and in Add_Click without a check, so a group passed in must carry
            // its queue.
            if (agentsGroup != null)
                Title = agentsGroup.Queue.DisplayName;
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (_agentsGroup == null)
            {
                Close();
                return;
            }
            var phoneControl = SimpleIoc.Default.GetInstance<IGlobalPhoneControl>();
            var failed = lstPhones.SelectedItems.Cast<IPhoneItem>()
                .Where(p => !phoneControl.AddMemberToQueue(_agentsGroup.Queue.Name, p.Extension, 0)).Select(p => p.DisplayText).ToList();
            if (failed.Count > 0)
                MessageBox.Show(this, "Could not add: " + string.Join(", ", failed), Title);
            else
                Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
