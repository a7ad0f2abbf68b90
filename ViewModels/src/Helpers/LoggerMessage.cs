using System;

namespace Helpers
{
    /// <summary>An error for Logger.LogError, sent by code that does not reference the logger.</summary>
    public class LoggerMessage
    {
        public LoggerMessage(Exception exception, string note)
        {
            Exception = exception;
            Note = note;
        }

        public Exception Exception { get; set; }
        public string Note { get; set; }
    }
}
