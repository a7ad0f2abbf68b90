/*
 * Carries one employee state entry, set by the constructor and still replaceable through its
 * public setter.
 */
using Models;

namespace ViewModels.Messages
{
    public class OpenEmployeeStateChangedWindow
    {
        public OpenEmployeeStateChangedWindow(EmployeeStateEntry employeeStateEntry)
        {
            EmployeeStateEntry = employeeStateEntry;
        }

        public EmployeeStateEntry EmployeeStateEntry { get; set; }
    }
}
