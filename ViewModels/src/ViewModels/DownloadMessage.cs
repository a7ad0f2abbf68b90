/*
 * Pairs a message text with a DownloadViewModel in one object.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace ViewModels
{
    public class DownloadMessage
    {
        public string Message { get; set; }
        public DownloadViewModel ViewModel { get; set; }
    }
}
