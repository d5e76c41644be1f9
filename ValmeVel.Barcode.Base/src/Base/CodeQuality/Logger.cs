/*
 * Gives static access to logging. Init resolves the ILogger registered in a container and keeps it
 * in a static field. After that, every member forwards unchanged to that one instance, so code can
 * log without holding a logger reference. Init must run first, as Bootstrapper.Configure does. Any
 * member used before Init dereferences a null field and throws NullReferenceException.
 */
using System;

namespace ValmeVel.Barcode.Base.CodeQuality
{
    public class Logger
    {
        /// <summary>
        /// Shared by every caller. A later Init call replaces it with whatever the new container
        /// resolves.
        /// </summary>
        private static ILogger _logger;

        public static void Init(IIOCContainer container)
        {
            // Throws TypeNotRegisteredException when no ILogger was registered, and the field
            // keeps its previous value.
            _logger = container.Resolve<ILogger>();
        }

        public static string ConflictResolutionPath
        {
            get => _logger.ConflictResolutionPath;
            set => _logger.ConflictResolutionPath = value;
        }

        /// <summary>
        /// Reads the current instance on each call, so it becomes true once EnableDebugLoggingMode
        /// succeeds.
        /// </summary>
        public static bool IsDebugEnabled => _logger.IsDebugEnabled;

        public static void EnableDebugLoggingMode(string loggingFolder)
        {
            _logger.EnableDebugLoggingMode(loggingFolder);
        }

        public static void LogInfoToBrarezaLog(string sMessage)
        {
            _logger.LogInfoToBrarezaLog(sMessage);
        }

        public static void LogWarningToBrarezaLog(string sMessage)
        {
            _logger.LogWarningToBrarezaLog(sMessage);
        }

        public static void LogErrorToBrarezaLog(string message)
        {
            _logger.LogErrorToBrarezaLog(message);
        }

        public static void LogExceptionToBrarezaLog(string error, Exception exException)
        {
            _logger.LogExceptionToBrarezaLog(error, exException);
        }

        public static void LogMessageToCustomFile(string sMessage)
        {
            _logger.LogMessageToCustomFile(sMessage);
        }

        public static void LogErrorToCustomFile(string error)
        {
            _logger.LogErrorToCustomFile(error);
        }

        public static void LogExceptionToCustomFile(string error, Exception exException)
        {
            _logger.LogExceptionToCustomFile(error, exException);
        }

        public static void WriteDebugToFileInLogDirectoryForXPDInputXML(string filename, string contents,
            string fileDescription)
        {
            _logger.WriteDebugToFileInLogDirectoryForXPDInputXML(filename, contents, fileDescription);
        }

        public static void WriteDebugToFileInLogDirectoryForXPDOutputXML(string filename, string contents)
        {
            _logger.WriteDebugToFileInLogDirectoryForXPDOutputXML(filename, contents);
        }

        public static void WriteDebugToFileInLogDirectory(string filename, string contents, bool append)
        {
            _logger.WriteDebugToFileInLogDirectory(filename, contents, append);
        }

        /// <summary>
        /// Forwards even when debug mode is off, and BarcodeLogger writes these files regardless of
        /// that mode.
        /// </summary>
        public static void WriteConflictResolution(string filename, string data, bool append)
        {
            _logger.WriteConflictResolution(filename, data, append);
        }
    }
}
