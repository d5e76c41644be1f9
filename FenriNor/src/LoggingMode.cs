/*
 * Logging levels: nothing, only exceptions, or everything.
 */
namespace FenriNor
{
    public enum LoggingMode
    {
        None,
        ExceptionsOnly,
        All
    }
}
