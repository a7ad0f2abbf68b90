namespace ViewModels.Messages
{
    /// <summary>Asks the softphone view model to load; the receiver hands itself back in viewModel.</summary>
    public class LoadSoftphoneAsyncMessage
    {
        public LoadSoftphoneAsyncMessage(string companyID, string extension)
        {
            CompanyID = companyID;
            Extension = extension;
        }

        public string CompanyID { get; set; }
        public string Extension { get; set; }
        public SoftphoneViewModel viewModel { get; set; }
    }
}
