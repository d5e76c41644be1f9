/*
 * Declares two contracts. One is a small container that maps a type to a registered object with a
 * singleton or transient life cycle. The other is the logging surface that BarcodeLogger
 * implements and the static Logger forwards to.
 */
using System;

namespace ValmeVel.Barcode.Base.CodeQuality
{
    public interface IIOCContainer
    {
        void RegisterSingleton<TTypeToResolve>(object Instance);
        void Register<TTypeToResolve>(object Instance, LifeCycle lifeCycle);
        TTypeToResolve Resolve<TTypeToResolve>();
        object Resolve(Type typeToResolve);
    }

    public enum LifeCycle
    {
        /// <summary>
        /// With Singleton, the registered object is returned every time. With Transient,
        /// IOCContainer builds a new instance from it on each resolve.
        /// </summary>
        Singleton, Transient
    }

    public interface ILogger
    {
        string ConflictResolutionPath { get; set; }
        void EnableDebugLoggingMode(string loggingFolder);
        bool IsDebugEnabled { get; }
        void LogErrorToBrarezaLog(string message);
        void LogErrorToCustomFile(string error);
        void LogExceptionToBrarezaLog(string error, Exception exException);
        void LogExceptionToCustomFile(string error, Exception exException);
        void LogInfoToBrarezaLog(string sMessage);
        void LogMessageToCustomFile(string sMessage);
        void LogWarningToBrarezaLog(string sMessage);

        void WriteDebugToFileInLogDirectoryForXPDInputXML(string filename, string contents,
            string fileDescription);

        void WriteDebugToFileInLogDirectoryForXPDOutputXML(string filename, string contents);
        void WriteConflictResolution(string filename, string data, bool append);
        void WriteDebugToFileInLogDirectory(string filename, string contents, bool append);
    }
}
