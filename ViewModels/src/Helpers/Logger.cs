/*
 * Writes diagnostics to two places: a plain-text file per day under LogPath, and a Serilog logger
 * that exists only after CreateLogger has run. Errors and fatals go to both places, while info and
 * warning messages go only to Serilog. CreateLogger also subscribes to messenger messages, so
 * other code can log errors or write to a separate local file by sending a message. Failures while
 * logging are swallowed, except in LogLocalSpec.
 */
using Microsoft.Extensions.Configuration;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using ViewModels.Globals;
using ViewModels.Handlers;

namespace Helpers
{
    public static class Logger
    {
        #region Variable area

        /// <summary>
        /// This is the folder for the daily error files and must be set before errors are logged
        /// for the files to land in the intended place.
        /// </summary>
        public static string LogPath;

        /// <summary>
        /// This stays null until CreateLogger runs; while it is null, every Serilog call is
        /// skipped.
        /// </summary>
        static Serilog.ILogger LoggerService;

        #endregion Variable area

        #region Method area

        public static void LogError(Exception ex)
        {
            LogError(ex, null);
        }

        public static void LogError(Exception ex, string note)
        {
            // The local file is written first, whether or not Serilog is available.
            LogLocal(ex, note);
            try
            {
                if (LoggerService != null)
                {
                    LoggerService.Error(ex, note);
                }
            }
            catch (Exception)
            {

            }
        }

        public static void LogFatal(Exception ex, string note = "")
        {
            try
            {
                LogLocal(ex, note);
                if (LoggerService != null)
                {
                    if (String.IsNullOrEmpty(note))
                    {
                        // An empty note is replaced by the exception message, so the Serilog entry
                        // always has text.
                        note = ex.Message;
                    }
                    LoggerService.Fatal(ex, note);
                }
            }
            catch (Exception)
            {

            }
        }

        public static void LogInfo(string note)
        {
            try
            {
                if (LoggerService != null)
                {
                    LoggerService.Information(note);
                }
            }
            catch (Exception)
            {

            }
        }

        public static void LogWarning(string note)
        {
            try
            {
                if (LoggerService != null)
                {
                    LoggerService.Warning(note);
                }
            }
            catch (Exception)
            {

            }
        }

        static void LogLocal(Exception ex, string note = "")
        {
            // Nothing is written to the file while a debugger is attached.
            if (!Debugger.IsAttached)
            {
                try
                {
                    StringBuilder sb = new StringBuilder();
                    // There is one file per calendar day, named by the date in year-month-day
                    // digits with a .log extension.
                    string file = LogPath + @"\" + DateTime.Now.ToString("yyyyMMdd") + ".log";
                    sb.AppendLine("*** START ***");
                    sb.AppendLine(DateTime.Now.TimeOfDay.ToString());
                    sb.Append("NOTE: ");
                    sb.AppendLine(note);
                    sb.AppendLine();
                    int exceptionLevel = 1;
                    // This walks the InnerException chain and numbers each level; one exception
                    // with one inner exception gives levels 1 and 2. A null exception writes only
                    // the note.
                    while (ex != null)
                    {
                        sb.Append("Exception level ");
                        sb.AppendLine((exceptionLevel++).ToString());

                        sb.Append("Type: ");
                        sb.AppendLine(ex.GetType().Name);

                        sb.Append("Message: ");
                        sb.AppendLine(ex.Message);

                        sb.Append("Stack trace: ");
                        sb.AppendLine(ex.StackTrace);
                        sb.AppendLine();

                        ex = ex.InnerException;
                    }
                    sb.AppendLine("*** END ***");
                    sb.AppendLine();
                    File.AppendAllText(file, sb.ToString());
                }
                catch (Exception)
                {

                }
            }
        }

        internal static void CreateLogger()
        {
            LoggerService = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<Serilog.ILogger>();
            // LoggerService is the recipient for both subscriptions, so LoggerMessage is routed to
            // LogError and LocalLogMessage to LogLocalSpec.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<LoggerMessage>(LoggerService, LoggerMessageReceived);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<LocalLogMessage>(LoggerService, LogLocalInfoMessageReceived);
        }

        private static void LogLocalInfoMessageReceived(LocalLogMessage obj)
        {
            LogLocalSpec(obj.LogMessage,obj.DirectoryName);
        }

        /// <summary>
        /// The name is built once, when the type is first initialized, from "Communicator_Log_"
        /// plus that day's date. A process that keeps running keeps writing to the same file.
        /// </summary>
        static string fileName = String.Format("{1}_{0:yyyy-MM-dd}.txt", DateTime.Now, "Communicator_Log");
        static object lockObj = new object();

        public static void LogLocalSpec(string message, string dirName)
        {
            // The folder is a directory of that name directly under C:\, and it is created if it
            // is missing.
            string LocalOutPutPath = "C:\\" + dirName + "\\";

            if (!Directory.Exists(LocalOutPutPath)) Directory.CreateDirectory(LocalOutPutPath);
            string path = Path.Combine(LocalOutPutPath, fileName);
            // The lock serializes writers within this process. Nothing is caught here, so I/O
            // errors reach the caller.
            lock (lockObj)
            {
                using (FileStream fs = new FileStream(path, FileMode.Append, FileAccess.Write))
                {
                    using (StreamWriter writer = new StreamWriter(fs))
                    {
                        string msg = "-------------------------------------------------------"
                                     + Environment.NewLine
                                     + message.ToString();
                        writer.WriteLine(msg);
                    }
                }
            }
        }

        private static void LoggerMessageReceived(LoggerMessage message)
        {
            LogError(message.Exception, message.Note);
        }

        #endregion Method area

    }
}
