/*
 * Carries the employee whose state changed; the employee cannot be replaced once the message is
 * constructed.
 */
using Models;

namespace ViewModels.Messages
{
    public class OnEmployeeStateChangedMessage
    {
        public OnEmployeeStateChangedMessage(EmployeeElement employee)
        {
            Employee = employee;
        }

        public EmployeeElement Employee { get; private set; }
    }
}
