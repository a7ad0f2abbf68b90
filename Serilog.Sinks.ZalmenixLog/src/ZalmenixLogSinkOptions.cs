using System.Net.Http;

namespace Serilog.Sinks.ZalmenixLog
{
    /// <summary>Where the log sink posts: the log service's URL, through the given HttpClient.</summary>
    public class ZalmenixLogSinkOptions
    {
        public HttpClient HttpClient { get; set; }

        public string LogServiceUrl { get; set; }
    }
}
