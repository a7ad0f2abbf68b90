/*
 * Carries one number string, set at construction and still settable later.
 */
namespace ViewModels.Messages
{
    public class PhoneControlMakeCallMessage
    {
        public PhoneControlMakeCallMessage(string number)
        {
            Number = number;
        }

        public string Number { get; set; }
    }
}
