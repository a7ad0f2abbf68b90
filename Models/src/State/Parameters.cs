namespace Models.State
{
    /// <summary>The employee and the state to set on it (a converter's output for a command).</summary>
    public class ParameterChangeState
    {
        public EmployeeElement Employee { get; set; }

        public EmployeeState NewState { get; set; }
    }

    /// <summary>The phone a mail goes to and the template its text comes from (a converter's output for a command).</summary>
    public class MailPhoneParameter
    {
        public IPhoneItem Phone { get; set; }

        public MessageTemplate Template { get; set; }
    }
}
