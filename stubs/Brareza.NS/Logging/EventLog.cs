/*
 * Stands in for the platform's event log (Brareza.NS.Logging.EventLog). Each report is appended as
 * one line to a text file: the path in the appSetting "Brareza.EventLogFile", else
 * Brareza/EventLog.log under the temp folder. Callers report from catch blocks, so nothing here
 * throws.
 */
using System;
using System.Configuration;
using System.IO;

namespace Brareza.NS.Logging
{
    public static class EventLog
    {
        public const int SEVERITY_ERROR = 1;
        public const int SEVERITY_WARNING = 2;
        public const int SEVERITY_INFO = 4;

        private static readonly object fileLock = new object();

        public static string LogFile
        {
            get
            {
                string path = ConfigurationManager.AppSettings["Brareza.EventLogFile"];
                return string.IsNullOrEmpty(path)
                    ? Path.Combine(Path.Combine(Path.GetTempPath(), "Brareza"), "EventLog.log")
                    : path;
            }
        }

        public static void ReportInfo(string message, string category)
        {
            Write(SEVERITY_INFO, message, category, null);
        }

        public static void ReportWarning(string message)
        {
            Write(SEVERITY_WARNING, message, null, null);
        }

        public static void ReportWarning(string message, string category)
        {
            Write(SEVERITY_WARNING, message, category, null);
        }

        public static void ReportError(string message, string category)
        {
            Write(SEVERITY_ERROR, message, category, null);
        }

        public static void ReportException(string message, Exception e)
        {
            Write(SEVERITY_ERROR, message, null, e);
        }

        public static void ReportException(int severity, string message, string category, Exception e)
        {
            Write(severity, message, category, e);
        }

        private static void Write(int severity, string message, string category, Exception e)
        {
            try
            {
                string severityName = severity == SEVERITY_ERROR ? "Error" : severity == SEVERITY_WARNING ? "Warning" : "Info";
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + severityName + " [" + category + "] " + message;
                if (e != null)
                    line += Environment.NewLine + e;
                lock (fileLock)
                {
                    string file = LogFile;
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
                    File.AppendAllText(file, line + Environment.NewLine);
                }
            }
            catch
            {
                // The event log is the last place a failure can go.
            }
        }
    }
}
