using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Net;
using System.Threading.Tasks;

namespace ViewModels
{
    public class DownloadViewModel : ViewModelBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DownloadViewModel(string url, string text)
        {
            Url = url;
            DownloadText = text;
        }

        private int _downloadProcent;
        /// <summary>
        /// Property to hold the downloadProcent of the download
        /// </summary>
        public int DownloadProcent
        {
            get
            {
                return _downloadProcent;
            }
            set
            {
                if (_downloadProcent != value)
                {
                    _downloadProcent = value;
                    RaisePropertyChanged(() => DownloadProcent);
                }
            }
        }

        private byte[] _data;
        /// <summary>
        /// Property to hold the downloaded data
        /// </summary>
        public byte[] Data
        {
            get
            {
                return _data;
            }
            set
            {
                if (_data != value)
                {
                    _data = value;
                    RaisePropertyChanged(() => Data);
                }
            }
        }

        private string _downloadText;
        /// <summary>
        /// Property to hold the text that is showed when a file is beeing downloaded
        /// </summary>
        public string DownloadText
        {
            get
            {
                return _downloadText;
            }
            set
            {
                if (_downloadText != value)
                {
                    _downloadText = value;
                    RaisePropertyChanged(() => DownloadText);
                }
            }
        }

        /// <summary>
        /// Property to hold the WebClient
        /// </summary>
        private WebClient Client { get; set; }
        /// <summary>
        /// Property for the Url used to download the file
        /// </summary>
        private string Url { get; set; }

        /// <summary>
        /// Method that starts the download and returns the dataResult
        /// </summary>
        public async Task<byte[]> StartDownload()
        {
            Messenger.Default.Send(new DownloadMessage { Message = "Open", ViewModel = this });

            Client = new WebClient();
            Client.DownloadDataCompleted += Client_DownloadDataCompleted;
            Client.DownloadProgressChanged += Client_DownloadProgressChanged;

            WebClient client = Client;
            try
            {
                return await client.DownloadDataTaskAsync(Url);
            }
            finally
            {
                client.DownloadDataCompleted -= Client_DownloadDataCompleted;
                client.DownloadProgressChanged -= Client_DownloadProgressChanged;
                client.Dispose();
            }
        }

        /// <summary>
        /// Event used when the download is compleated
        /// </summary>
        private void Client_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Event used when the downloadprocent have changed
        /// </summary>
        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            DownloadProcent = e.ProgressPercentage;
        }

        /// <summary>
        /// Method to cancel the download using the WebClient
        /// </summary>
        public void CancelDownload()
        {
            if (Client != null)
            {
                Client.CancelAsync();
            }
        }
    }
}
