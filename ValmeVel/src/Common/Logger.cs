/*
 * Writes text lines to one log file: App_Data/Log.txt in the web application when an HttpContext
 * is present, otherwise the relative path Logs/Log.txt. Log checks a message's level against the
 * CurrentLogLevel mask, adds a level tag and the local time, and passes the line to WriteLine.
 * WriteLine opens, writes and closes the file on every call, under a lock that all instances
 * share. The Instance property creates a logger with every level enabled, and that logger empties
 * the file when it is created.
 */
using System;
using System.IO;
using System.Web;

namespace ValmeVel.Common
{
    public class Logger
    {
        /// <summary>
        /// Each named level is a single bit, so CurrentLogLevel can enable any combination of them;
        /// All sets every bit.
        /// </summary>
        [Flags]
        public enum LogLevel
        {
            Debug = 0x01,
            Info = 0x02,
            Warn = 0x04,
            Error = 0x08,
            All = 0xFF
        }

        private readonly string Filename;
        private LogLevel Level;
        private LogLevel DefaultLevel;
        private static Logger instance = null;
        /// <summary>
        /// The lock is static because every instance in the same context writes to the same file.
        /// </summary>
        private static readonly object writeLock = new object();

        public static Logger Instance
        {
            get
            {
                if (instance == null)
                    instance = new Logger();
                return instance;
            }
        }

        public Logger() : this(false, LogLevel.All, "")
        {

        }

        public Logger(bool append, LogLevel level) : this(append, level, "")
        {

        }

        public Logger(bool append, LogLevel level, string title)
        {
            // The relative path resolves against the process's current directory.
            if (HttpContext.Current != null)
                Filename = HttpContext.Current.Server.MapPath("~/App_Data/Log.txt");
            else
                Filename = "Logs/Log.txt";
            Level = level;
            // The default level always starts at Debug, whatever level is passed in.
            DefaultLevel = LogLevel.Debug;
            if (!append)
            {
                // Opening the file without append truncates it, and the empty text adds no line,
                // so the file ends up empty.
                WriteLine("", false);
                if (title != "")
                    LogRaw(title);
            }
        }
        /// <summary>
        /// Log raw text without timestamp and line prefix
        /// </summary>
        /// <param name="text">Text to log</param>
        public void LogRaw(string text)
        {
            WriteLine(text, true);
        }

        /// <summary>
        /// Log text with current timestamp and line prefix with the default level
        /// </summary>
        /// <param name="text">Text to log</param>
        public void Log(string text)
        {
            Log(text, DefaultLevel);
        }

        /// <summary>
        /// Log text with current timestamp and line prefix integrating the specified log level
        /// </summary>
        /// <param name="text">Text to log</param>
        /// <param name="level">Level of the message</param>
        public void Log(string text, LogLevel level)
        {
            // Example: Level Warn|Error (0x0C) with level Info (0x02) gives 0, so the message is
            // dropped.
            if ((level & Level) == 0)
                return;

            // All passes any non-zero mask and is then replaced by the default level, so the
            // message gets that level's tag.
            if (level == LogLevel.All)
                level = DefaultLogLevel;

            String prepend;
            switch (level)
            {
                case LogLevel.Debug:
                    prepend = "DEBUG " + DateTime.Now.ToString() + " ";
                    break;
                // The two spaces pad INFO to the width of DEBUG and ERROR, so the text columns
                // line up.
                case LogLevel.Info:
                    prepend = "INFO  " + DateTime.Now.ToString() + " ";
                    break;
                case LogLevel.Warn:
                    prepend = "WARN  " + DateTime.Now.ToString() + " ";
                    break;
                case LogLevel.Error:
                    prepend = "ERROR " + DateTime.Now.ToString() + " ";
                    break;
                // A combined level such as Warn|Error passes the mask when either bit is enabled,
                // but it matches no case and is written without a tag or timestamp.
                default:
                    prepend = "";
                    break;
            }

            String withPrepend = prepend + text;
            WriteLine(withPrepend, true);
        }

        /// <summary>
        /// Indicates what messages are currently logged
        /// </summary>
        public LogLevel CurrentLogLevel
        {
            get { return Level; }
            set { Level = value; }
        }

        /// <summary>
        /// Indicates the log level of new messages
        /// </summary>
        public LogLevel DefaultLogLevel
        {
            get { return DefaultLevel; }
            set { DefaultLevel = value; }
        }

        private void WriteLine(string text, bool append)
        {
            try
            {
                lock (writeLock)
                {
                    if (!Directory.Exists(Path.GetDirectoryName(Filename)))
                        Directory.CreateDirectory(Path.GetDirectoryName(Filename));
                    using (StreamWriter w = new StreamWriter(Filename, append))
                    {
                        // Empty text writes nothing, so LogRaw("") leaves the file unchanged.
                        if (text != "")
                            w.WriteLine(text);
                        w.Flush();
                        w.Close();
                    }
                }
            }
            catch
            {
                // The exception is rethrown unchanged, so I/O failures reach whoever called Log or
                // LogRaw.
                throw;
            }
        }
    }
}
