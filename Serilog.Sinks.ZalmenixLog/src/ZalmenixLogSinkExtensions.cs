using Serilog.Configuration;

namespace Serilog.Sinks.ZalmenixLog
{
    public static class ZalmenixLogSinkExtensions
    {
        /// <summary>Sends the log events to the log service that the options name.</summary>
        public static LoggerConfiguration ZalmenixLogSink(this LoggerSinkConfiguration sinkConfiguration, ZalmenixLogSinkOptions options)
        {
            return sinkConfiguration.Sink(new ZalmenixLogSink(options));
        }
    }
}
