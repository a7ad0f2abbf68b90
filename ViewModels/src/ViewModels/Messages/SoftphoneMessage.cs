/*
 * Message whose only data is the settable phone line number lastPhoneline.
 */
namespace ViewModels.Messages
{

    public class SoftphoneMessage
    {
        public int lastPhoneline { get; set; }

        public SoftphoneMessage()
        {
        }
    }
}
