/*
 * Stands in for the platform's second event log front (Brareza.Diagnostics.Logging.EventLog): the
 * same log as Brareza.NS.Logging.EventLog.
 */
using System;

namespace Brareza.Diagnostics.Logging
{
    public static class EventLog
    {
        public static void ReportException(string message, Exception e)
        {
            Brareza.NS.Logging.EventLog.ReportException(message, e);
        }
    }
}
