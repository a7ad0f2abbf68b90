/*
 * Messenger message derived from MVVM Light's MessageBase that pairs an employee with a state
 * schedule. The alias pins EmployeeStateSchedule to the Models type, so the name cannot become
 * ambiguous with the DTO import. Both values stay settable.
 */
using Models;
using EmployeeStateSchedule = Models.EmployeeStateSchedule;
using Communicator.Services.DTO;
using GalaSoft.MvvmLight.Messaging;

namespace ViewModels.Messages
{
    public class OnEmployeeStateEndMessage : MessageBase
    {
        public OnEmployeeStateEndMessage(EmployeeStateSchedule employeeStateSchedule, EmployeeElement employee)
        {
            EmployeeStateSchedule = employeeStateSchedule;
            Employee = employee;
        }

        public EmployeeStateSchedule EmployeeStateSchedule { get; set; }

        public EmployeeElement Employee { get; set; }
    }
}
