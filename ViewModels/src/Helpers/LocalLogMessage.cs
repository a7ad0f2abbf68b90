namespace Helpers
{
    /// <summary>A line for the local log file under C:\DirectoryName (see Logger.LogLocalSpec).</summary>
    public class LocalLogMessage
    {
        public LocalLogMessage(string logMessage, string directoryName)
        {
            LogMessage = logMessage;
            DirectoryName = directoryName;
        }

        public string LogMessage { get; set; }
        public string DirectoryName { get; set; }
    }
}
