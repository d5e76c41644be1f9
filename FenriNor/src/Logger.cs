/*
 * Appends timestamped records to numbered log files under PhysicalPath. When a file would pass
 * MaxFileSizeKb, writing moves to the next number, and the oldest listed file is deleted when the
 * total would pass MaxLogSizeKb. The current number and the file list are kept in index.xml, which
 * is loaded on the first write and rewritten at each rollover. All state is static, WriteEvent
 * serializes writers with a single lock, and PhysicalPath must be set before anything is written.
 * Mode None drops everything, ExceptionsOnly keeps only exception writes, and All also keeps text
 * and byte writes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;


namespace FenriNor
{
    /// <summary>
    /// Class that writes a log.
    /// Supports both events and exceptions written into log files that are rotated based on
    /// their size. MaxFileSizeKb (default = 256KB), MaxLogSizeKb (default = 1024KB), Mode
    /// (default = ExceptionsOnly). Log file names do have a increasing numeric structure
    /// (00000.log etc.) and are listed in the "index.xml" index file.
    /// </summary>
    public class Logger
    {
        private const string NEW_LINE = "\r\n";
        private const string LOG_INDEX_FILE = "index.xml";
        private const string LOG_FILE_EXTENSION = ".log";
        /// <summary>
        /// One line per exception: indentation, the quoted message, then the exception type in
        /// brackets.
        /// </summary>
        private const string EXCEPTION_FORMAT = "{0}\"{1}\" [{2}]\r\n";

        /// <summary>
        /// Max file size in KB
        /// </summary>
        public static readonly int MaxFileSizeKb = 256;
        /// <summary>
        /// Size of the current file as last measured in WriteEvent.
        /// </summary>
        private static long m_currentFileSize = 0;
        /// <summary>
        /// Five-digit zero padding, so index 7 gives "00007".
        /// </summary>
        private const string LOG_FILE_STRING_FORMAT = "D5";
        private static string m_folderPath = string.Empty;
        private static string m_folderName = string.Empty;
        /// <summary>
        /// Total cap in KB; the default 1024 holds four files of 256 KB.
        /// </summary>
        private static int m_maxLogSize = 1024;
        /// <summary>
        /// Number of the file being written, read from the index's "current" attribute.
        /// </summary>
        private static int m_currentIndex = 0;
        private static LoggingMode m_mode = LoggingMode.ExceptionsOnly;

        /// <summary>
        /// UTF8Encoding(true) makes the index XmlWriter emit a byte order mark; message bytes from
        /// GetBytes carry none.
        /// </summary>
        private static readonly Encoding encoding = new UTF8Encoding(true);

        private static readonly object s_threadSync = new object();
        /// <summary>
        /// Empty until the first write; GetLogFileName treats empty as the signal to load the
        /// index.
        /// </summary>
        private static string m_currentFileName = string.Empty;
        /// <summary>
        /// Names of the retained log files, oldest first, as listed in index.xml.
        /// </summary>
        private static readonly System.Collections.Generic.List<string> m_logFiles = new System.Collections.Generic.List<string>();


        ///<summary>
        /// Gets a physical full path to the log directory.
        /// </summary>
        private static string _physicalPath = "";
        /// <summary>
        /// The getter throws while no path is set, so any write before setup fails. Rolled-over
        /// file names and deletions join this value and the file name directly, without adding a
        /// separator.
        /// </summary>
        public static string PhysicalPath
        {
            get
            {
                if (string.IsNullOrEmpty(_physicalPath))
                    throw new ArgumentNullException("Log file path not specified.");
                return _physicalPath;
            }

            set
            {
                _physicalPath = value;
            }
        }


        public static int MaxLogSizeKb
        {
            get
            {
                return m_maxLogSize;
            }
            set
            {
                // Accepts only whole multiples of MaxFileSizeKb that are not below it: 512 and
                // 1024 pass, while 300 throws FormatException.
                if (value < MaxFileSizeKb)
                {
                    throw new FormatException("MaxLogSize must be greater than MaxFileSize");
                }
                if (value % MaxFileSizeKb == 0)
                {
                    m_maxLogSize = value;
                }
                else
                {
                    throw new FormatException("MaxLogSize must an increment value of MaxFileSize");
                }
            }
        }

        public static LoggingMode Mode
        {
            get
            {
                return m_mode;
            }
            set
            {
                m_mode = value;
            }
        }

        /// <summary>
        /// Gets the name of the current log file.
        /// </summary>
        /// <value>The name of the current log file.</value>
        public string CurrentLogFile
        {
            get
            {
                return m_currentFileName;
            }
        }

        /// <summary>
        /// Write the specified exception to the rotating log files.
        /// </summary>
        /// <param name="category">The message category.</param>
        /// <param name="exception">The exception to log</param>
        public static void Write(string category, Exception exception)
        {
            Write(category, exception, null);
        }

        /// <summary>
        /// Write the specified exception to the rotating log files.
        /// </summary>
        /// <param name="category">The message category.</param>
        /// <param name="exception">The exception to log</param>
        /// <param name="text">The message</param>
        public static void Write(string category, Exception exception, string text)
        {
            // Exceptions are written in both ExceptionsOnly and All modes.
            if (Mode != LoggingMode.None)
            {
                StringBuilder builder = new StringBuilder();

                if (!string.IsNullOrEmpty(text))
                    builder.Append(text).Append(NEW_LINE);

                //Walk through the inner exceptions
                StringBuilder spacer = new StringBuilder();
                // Walks the InnerException chain, indenting each level four spaces more than its
                // parent: an outer exception wrapping one inner gives a line for the outer, then
                // an indented line for the inner. Only the outermost stack trace is appended, and
                // a null exception throws when its StackTrace is read.
                Exception innerException = exception;
                while (innerException != null)
                {
                    builder.Append(string.Format(EXCEPTION_FORMAT, spacer, innerException.Message, innerException.GetType().FullName));
                    spacer.Append("    ");
                    innerException = innerException.InnerException;
                }

                builder.Append("Stack Trace:").Append(NEW_LINE);
                builder.Append(exception.StackTrace).Append(NEW_LINE);

                byte[] encodedMessage = encoding.GetBytes(builder.ToString());
                WriteEvent(category, encodedMessage, 0, encodedMessage.Length);
            }
        }

        /// <summary>
        /// Write the specified array of bytes to the rotating log files.
        /// </summary>
        /// <param name="category">The message category</param>
        /// <param name="data">The bytes of data to write.</param>
        /// <param name="offset">The beginning index of bytes.</param>
        /// <param name="count">The number of bytes to write.</param>
        public static void Write(string category, byte[] data, int offset, int count)
        {
            // Raw bytes are logged only in All mode.
            if (m_mode == LoggingMode.All)
            {
                WriteEvent(category, data, offset, count);
            }
        }

        /// <summary>
        /// Write the specified string to the rotating log files.
        /// </summary>
        /// <param name="category">The message category</param>
        /// <param name="text">The message.</param>
        public static void Write(string category, string text)
        {
            if (m_mode == LoggingMode.All)
            {
                byte[] data = encoding.GetBytes(text);
                WriteEvent(category, data, 0, data.Length);
            }
        }


        private static void CreateFile(string fileFillPath)
        {
            // Creates an empty file and closes the handle at once, so the File.Open in append mode
            // below can open it.
            using (File.Create(fileFillPath))
            { }
        }

        /// <summary>
        /// Inside the lock, WriteEvent resolves the current file, loading the index on first use,
        /// and measures it. If the size plus count exceeds MaxFileSizeKb * 1024 (262144 bytes), it
        /// moves to the next number first. For example, a file of 262000 bytes and a 200-byte
        /// message give 262200, so the record goes to 00001.log. Header bytes are not counted in
        /// this check.
        /// </summary>
        private static void WriteEvent(string category, byte[] buffer, int offset, int count)
        {
            lock (s_threadSync)
            {
                m_currentFileName = GetLogFileName();

                if (!File.Exists(m_currentFileName))
                {
                    CreateFile(m_currentFileName);
                }
                FileInfo fileLog = new FileInfo(m_currentFileName);
                m_currentFileSize = fileLog.Length;

                Int64 newLength = m_currentFileSize + count;

                // switch to next log file
                if (newLength > MaxFileSizeKb * 1024)
                {
                    m_currentIndex++;
                    m_currentFileName = PhysicalPath + m_currentIndex.ToString(LOG_FILE_STRING_FORMAT) +
                                        LOG_FILE_EXTENSION;
                    m_logFiles.Add(m_currentIndex.ToString(LOG_FILE_STRING_FORMAT) + LOG_FILE_EXTENSION);
                    // Sums the listed files that exist; the new file has not been created yet, so
                    // it adds nothing.
                    Int64 dirSize = GetCurrentLogSize();


                    // When the total plus the message passes the cap, the oldest listed file is
                    // deleted and removed from the list, one file per rollover.
                    if (dirSize + count > MaxLogSizeKb * 1024)
                    {
                        string oldFIle = PhysicalPath + m_logFiles[0];
                        if (File.Exists(oldFIle))
                        {
                            File.Delete(oldFIle);
                        }
                        m_logFiles.RemoveAt(0);

                    }
                    // Saves the new number and list so that a restart continues from the
                    // rolled-over file.
                    CreateOrUpdateIndexFile(false);
                }

                // FileMode.Append creates the file if it is missing and positions at its end.
                using (FileStream file = File.Open(m_currentFileName, FileMode.Append))
                {
                    WriteEventHeader(category, file);
                    file.Write(buffer, offset, count);
                }
            }
        }

        private static void WriteEventHeader(string category, FileStream file)
        {
            // The header looks like an XML comment and uses the "u" sortable timestamp; a line
            // break is added first only when the file already has content, so a new file starts on
            // its first line.
            byte[] headerData = encoding.GetBytes(
                string.Format("{1}<!-- Event:{0:u}, Thread:{2}, Category:{3}-->{1}",
                DateTime.Now, file.Length > 0 ? NEW_LINE : string.Empty,
                System.Threading.Thread.CurrentThread.ManagedThreadId, category));
            file.Write(headerData, 0, headerData.Length);
        }

        /// <summary>
        /// Files that are listed but missing from disk are skipped, not counted.
        /// </summary>
        private static Int64 GetCurrentLogSize()
        {
            string phPath = PhysicalPath;
            string fileName = "";
            Int64 length = 0;
            FileInfo fileLog = null;
            foreach (string item in m_logFiles)
            {
                fileName = phPath + item;
                if (File.Exists(fileName))
                {
                    fileLog = new FileInfo(fileName);
                    length += fileLog.Length;
                }
            }
            return length;
        }

        #region Index file methods

        /// <summary>
        /// Only the first call, while the name is empty, loads the index and ensures the numbered
        /// file exists; later calls return the cached name.
        /// </summary>
        private static string GetLogFileName()
        {
            if (string.IsNullOrEmpty(m_currentFileName))
            {
                LoadIndexFile();

                m_currentFileName = Path.Combine(PhysicalPath, m_currentIndex.ToString(LOG_FILE_STRING_FORMAT) +
                                                                LOG_FILE_EXTENSION);
                if (!File.Exists(m_currentFileName))
                {
                    CreateFile(m_currentFileName);
                }
            }
            return m_currentFileName;
        }

        private static string GetIndexFile()
        {
            string fileName = LOG_INDEX_FILE;
            fileName = PhysicalPath + @"\" + fileName;
            return fileName;
        }

        private static void LoadIndexFile()
        {
            string fileName = GetIndexFile();

            if (!File.Exists(fileName))
                CreateOrUpdateIndexFile(true);

            m_currentIndex = 0;
            m_logFiles.Clear();

            using (StreamReader sr = new StreamReader(fileName, encoding))
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.CloseInput = true;

                using (XmlReader reader = XmlReader.Create(sr, settings))
                {
                    // Advance to Log element
                    while (reader.Read() && reader.Name != "log") ;

                    // The reader reached the end without a log element, so the index file is
                    // deleted and an exception is thrown.
                    if (reader.EOF)
                    {
                        File.Delete(fileName);
                        throw new NullReferenceException("Missing Log xml node");
                    }

                    try
                    {
                        // A missing or non-numeric "current" attribute is rethrown as
                        // FormatException.
                        m_currentIndex = Int32.Parse(reader["current"]);
                    }
                    catch (Exception exception)
                    {
                        throw new FormatException("Invalid data type for \"current\" attribute", exception);
                    }



                    // Moves to the first file element after log; if there is none, the reader ends
                    // on an empty name.
                    reader.ReadToFollowing("file");
                    if (reader.Name != "file")
                    {
                        throw new NullReferenceException("Missing file xml node");
                    }

                    // The default XmlWriterSettings do not indent, so self-closing file elements
                    // follow each other directly, and one Read moves from one to the next.
                    while (reader.Name == "file")
                    {
                        string logFile = reader["name"];
                        if (String.IsNullOrEmpty(logFile))
                        {
                            throw new NullReferenceException("Missing file name attribute");
                        }
                        m_logFiles.Add(logFile);
                        reader.Read();
                    }
                    reader.Close();
                }
                sr.Close();
            }
        }

        private static void CreateOrUpdateIndexFile(bool AddDefaultLogFileName)
        {
            string fileName = GetIndexFile();
            // FileMode.Create truncates the index, so it is rebuilt entirely from m_currentIndex
            // and m_logFiles.
            using (FileStream fileStream = new FileStream(fileName, FileMode.Create))
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = encoding;
                settings.CloseOutput = true;

                using (XmlWriter writer = XmlWriter.Create(fileStream, settings))
                {
                    writer.WriteStartElement("log");
                    writer.WriteAttributeString("current", m_currentIndex.ToString());

                    // With no listed files, a single entry named by the padded number, such as
                    // "00000.log", is written.
                    if (m_logFiles == null || m_logFiles.Count == 0)
                    {
                        writer.WriteStartElement("file");
                        writer.WriteAttributeString("name", m_currentIndex.ToString(LOG_FILE_STRING_FORMAT) + LOG_FILE_EXTENSION);
                        writer.WriteEndElement();
                    }
                    else
                    {
                        foreach (string file in m_logFiles)
                        {
                            writer.WriteStartElement("file");
                            writer.WriteAttributeString("name", file);
                            writer.WriteEndElement();
                        }
                    }

                    writer.WriteEndElement();
                    writer.Close();
                }
                fileStream.Close();
            }
        }

        #endregion
    }
}
