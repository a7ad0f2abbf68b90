using GalaSoft.MvvmLight.Messaging;
using ViewModels.Messages;

namespace ViewModels.Handlers
{
    /// <summary>Shows a toast through the main window.</summary>
    public static class ToastHandler
    {
        public static void ShowToast(string header, string text)
        {
            Messenger.Default.Send(new ToastMessage(header, text));
        }
    }
}
