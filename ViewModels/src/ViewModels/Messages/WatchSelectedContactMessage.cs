/*
 * Carries one employee element as the selected contact, which stays replaceable through its public
 * setter.
 */
using Models;

namespace ViewModels.Messages
{

    public class WatchSelectedContactMessage
    {
        public WatchSelectedContactMessage(EmployeeElement selectedContact)
        {
            SelectedContact = selectedContact;
        }

        public EmployeeElement SelectedContact { get; set; }
    }
}
