/*
 * Sends barcode log output to the event log and, once debug mode is on, to a text file and to side
 * files kept in that file's folder. Each public Log method writes to the event log first, then
 * passes the same text to the matching custom-file method, which writes only while IsDebugEnabled
 * is true. Every file write takes one lock and runs inside the ImpersonateAsSvc scope. Write
 * failures are caught and reported to the event log instead of being thrown.
 * EnableDebugLoggingMode must run before any debug file output appears. Conflict resolution files
 * are written whether or not debug mode is on.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using EventLog = Brareza.NS.Logging.EventLog;

namespace ValmeVel.Barcode.Base.CodeQuality
{
    public class BarcodeLogger : ILogger
    {
        private const string category = "Barcode";
        private const string PATH_SEP = "\\";
        /// <summary>
        /// Starts empty, so calling WriteConflictResolution before the setter runs passes an empty
        /// directory name, which DirectoryInfo rejects; WriteToFileInLogDirectory catches and
        /// reports that error.
        /// </summary>
        private string conflictResolutionPath = string.Empty;
        /// <summary>
        /// Only the first successful EnableDebugLoggingMode sets this, and nothing replaces it, so
        /// a later call with another folder keeps writing to the first file.
        /// </summary>
        private FileInfo _logFile;
        /// <summary>
        /// Serializes setup of the log file and every file write this instance makes, including the
        /// debug side files and conflict resolution files.
        /// </summary>
        private readonly object logFileLock = new Object();

        public string ConflictResolutionPath
        {
            get => conflictResolutionPath;
            set
            {
                // Example: "D:\Data\" is trimmed to "D:\Data" and becomes
                // "D:\Data\ConflictResolutionLogs". A null value throws here, because TrimEnd is
                // called on it.
                conflictResolutionPath = value.TrimEnd(PATH_SEP.ToCharArray()) + PATH_SEP + "ConflictResolutionLogs";
                // Leading separators are stripped only when no folder was given, so an empty value
                // gives "ConflictResolutionLogs", while "\Logs" and share paths keep their root.
                if (value.TrimEnd(PATH_SEP.ToCharArray()).Length == 0)
                    conflictResolutionPath = conflictResolutionPath.TrimStart(PATH_SEP.ToCharArray());
            }
        }

        public bool IsDebugEnabled { get; private set; }

        public void EnableDebugLoggingMode(string loggingFolder)
        {
            lock (logFileLock)
            {
                try
                {
                    if (_logFile == null)
                    {
                        var dir = new DirectoryInfo(loggingFolder);
                        if (!dir.Exists) dir.Create();
                        _logFile = new FileInfo(dir.FullName + PATH_SEP + GetLogFilename());
                    }

                    IsDebugEnabled = true;
                }
                catch
                {
                    // Any failure, such as a bad path or no right to create the folder, leaves
                    // debug mode off, so later file writes are skipped instead of failing.
                    EventLog.ReportWarning(
                        "Barcode Debug Logging Incorrectly Configured. Check Web.config & folder permissions.");
                    IsDebugEnabled = false;
                }
            }
        }

        public void LogInfoToBrarezaLog(string sMessage)
        {
            try
            {
                // Empty messages are skipped. A null message throws on Length, and the catch below
                // reports it as a logging failure.
                if (sMessage.Length > 0)
                {
                    EventLog.ReportInfo(sMessage, category);
                    LogMessageToCustomFile(sMessage);
                }
            }
            catch (Exception e)
            {
                EventLog.ReportException("Barcode logging failed. Check Web.config & folder permissions.", e);
            }
        }

        public void LogWarningToBrarezaLog(string sMessage)
        {
            try
            {
                if (sMessage.Length > 0)
                {
                    EventLog.ReportWarning(sMessage, category);
                    // The prefix is what marks warnings in the file, because LogToFile tags these
                    // lines with the MESSAGE level.
                    LogMessageToCustomFile("!!!WARNING!!! " + sMessage);
                }
            }
            catch (Exception e)
            {
                EventLog.ReportException("Barcode logging failed. Check Web.config & folder permissions.", e);
            }
        }

        public void LogErrorToBrarezaLog(string message)
        {
            try
            {
                if (message.Length > 0)
                {
                    EventLog.ReportError(message, category);
                    LogErrorToCustomFile(message);
                }
            }
            catch (Exception e)
            {
                EventLog.ReportException("Barcode logging failed. Check Web.config & folder permissions.", e);
            }
        }

        public void LogExceptionToBrarezaLog(string error, Exception exException)
        {
            try
            {
                // A null exception skips both targets, even when error text is given. Empty error
                // text is still logged.
                if (exException != null)
                {
                    EventLog.ReportException(error, exException);
                    LogExceptionToCustomFile(error, exException);
                }
            }
            catch (Exception e)
            {
                EventLog.ReportException("Barcode logging failed. Check Web.config & folder permissions.", e);
            }
        }

        public void LogMessageToCustomFile(string sMessage)
        {
            try
            {
                if (sMessage.Length > 0 && IsDebugEnabled) LogToFile(LogLevel.MESSAGE, sMessage);
            }
            catch (Exception e)
            {
                EventLog.ReportException("Barcode logging failed. Check Web.config & folder permissions.", e);
            }
        }

        public void LogErrorToCustomFile(string error)
        {
            try
            {
                if (error.Length > 0 && IsDebugEnabled) LogToFile(LogLevel.ERROR, error);
            }
            catch (Exception e)
            {
                EventLog.ReportException("Barcode logging failed. Check Web.config & folder permissions.", e);
            }
        }

        public void LogExceptionToCustomFile(string error, Exception exException)
        {
            // Writes the error text as one headed EXCEPTION line, then the whole inner-exception
            // chain from TraverseException as lines with no header.
            if (exException != null && IsDebugEnabled)
            {
                LogToFile(LogLevel.EXCEPTION, error);
                LogToFile(TraverseException(exException, 0));
            }
        }

        public void WriteDebugToFileInLogDirectoryForXPDInputXML(string filename, string contents,
            string fileDescription)
        {
            var fileDescriptionWithLines = "";
            if (!string.IsNullOrEmpty(fileDescription)) fileDescriptionWithLines = fileDescription + "\r\n\r\n";
            // append is false, so this starts the file fresh. Call it before the output variant
            // with the same filename so both sections end up in one file.
            WriteDebugToFileInLogDirectory(filename,
                fileDescriptionWithLines + "Input XML: \r\n\r\n" + contents, false);
        }

        public void WriteDebugToFileInLogDirectoryForXPDOutputXML(string filename, string contents)
        {
            WriteDebugToFileInLogDirectory(filename, "\r\n\r\nOutput XPD: \r\n\r\n" + contents, true);
        }

        public void WriteDebugToFileInLogDirectory(string filename, string contents, bool append)
        {
            // Side files go in the debug log's folder. When debug mode was never set up, the call
            // does nothing.
            if (IsDebugEnabled && _logFile != null)
                WriteToFileInLogDirectory(_logFile.Directory.FullName, filename, contents, append);
        }

        public void WriteConflictResolution(string filename, string data, bool append)
        {
            try
            {
                WriteToFileInLogDirectory(conflictResolutionPath, filename, data, append);
            }
            catch
            {
                EventLog.ReportWarning("Error writing Barcode Conflict Resolution Log. Check Web.config & folder permissions.");
            }
        }

        private void WriteToFileInLogDirectory(string directory, string filename, string data, bool append)
        {
            lock (logFileLock)
            {
                try
                {
                    var dir = new DirectoryInfo(directory);
                    if (!dir.Exists) dir.Create();

                    var file = new FileInfo(dir.FullName + PATH_SEP + filename);

                    // The write runs inside the scope returned by Impersonate.ImpersonateAsSvc,
                    // and that scope is disposed right after the writer closes.
                    using (Impersonate.ImpersonateAsSvc())
                    {
                        using (var sw = new StreamWriter(file.FullName, append))
                        {
                            sw.Write(data);
                        }
                    }
                }
                catch (Exception ex)
                {
                    EventLog.ReportException(EventLog.SEVERITY_ERROR, ex.Message, category, ex);
                }
            }
        }

        private void LogToFile(LogLevel level, string message)
        {
            lock (logFileLock)
            {
                try
                {
                    using (Impersonate.ImpersonateAsSvc())
                    {
                        // The file is opened and closed for each line, so each entry is complete
                        // on disk before the lock is released.
                        using (var sw = new StreamWriter(_logFile.FullName, true))
                        {
                            sw.WriteLine(GetLogLineHeader(level) + message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    EventLog.ReportException(EventLog.SEVERITY_ERROR, ex.Message, category, ex);
                }
            }
        }

        private void LogToFile(string message)
        {
            lock (logFileLock)
            {
                try
                {
                    using (Impersonate.ImpersonateAsSvc())
                    {
                        using (var sw = new StreamWriter(_logFile.FullName, true))
                        {
                            sw.WriteLine(message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    EventLog.ReportException(EventLog.SEVERITY_ERROR, ex.Message, category, ex);
                }
            }
        }

        private string GetLogLineHeader(LogLevel level)
        {
            // Produces "date time.fff AM/PM|cpu|LEVEL|". Here cpu is the milliseconds part (0 to
            // 999) of the process's total processor time, and LEVEL is the enum name, such as
            // ERROR.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff tt|") +
                   Process.GetCurrentProcess().TotalProcessorTime.Milliseconds + "|" + level + "|";
        }

        private string GetLogFilename()
        {
            // Joins the domain, the machine name and the tick count at setup with underscores, so
            // each setup gets its own file name.
            return Environment.UserDomainName + "_" + Environment.MachineName + "_" + DateTime.Now.Ticks +
                   ".log";
        }

        /// <summary>
        /// Recurses down InnerException one level at a time and returns an empty string at the end
        /// of the chain. Example: an exception with one inner exception gives a "----&gt;" block at
        /// level 0. It is followed by a block that opens with two "|" lines and "+--&gt;", indented
        /// by one tab.
        /// </summary>
        private string TraverseException(Exception e, int level)
        {
            var sb = new StringBuilder();
            if (e == null) return sb.ToString();

            var offset = new string(' ', 26);
            var indent = new string('\t', level);

            if (level > 0)
            {
                sb.AppendLine(offset + indent + '|');
                sb.AppendLine(offset + indent + '|');
                sb.Append(offset + indent + "+--> ");
            }
            else
            {
                sb.Append(offset + indent + "----> ");
            }

            sb.Append(indent + e.GetType().FullName + ": " + e.Message);
            // These five extra spaces apply only to the stack trace line. The recursive call
            // builds a fresh indent from level.
            indent += "     ";
            sb.AppendLine(offset + indent + e.StackTrace);
            sb.AppendLine();
            sb.Append(TraverseException(e.InnerException, level + 1));
            return sb.ToString();
        }

        private enum LogLevel
        {
            MESSAGE,
            ERROR,
            EXCEPTION
        }
    }
}
