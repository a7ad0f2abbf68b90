namespace ViewModels.Messages
{
    /// <summary>Message "Open" shows the import progress window for TotalContact contacts; any other closes it.</summary>
    public class ImportProcessWindowMessage
    {
        public ImportProcessWindowMessage(string message, int totalContact = 0)
        {
            Message = message;
            TotalContact = totalContact;
        }

        public string Message { get; set; }
        public int TotalContact { get; set; }
    }
}
