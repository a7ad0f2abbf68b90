/*
 * Message with one settable flag, CloseAfterSave, false unless set.
 */
namespace ViewModels.Messages
{
    public class MainSaveMessage
    {
        public bool CloseAfterSave { get; set; }
    }
}
