/*
 * Pairs a text message with a custom overview setting view model.
 */
namespace ViewModels
{
    public class CustomOverViewMessage 
    {
        public string Message { get; set; }
        public CustomOverviewSettingViewModel ViewModel { get; set; }
    }
}
