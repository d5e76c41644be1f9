/*
 * Stands in for the platform server's state (Brareza.NS.Server): whether an administrator has
 * paused it, from the appSetting "Brareza.ServerPaused" ("true" when paused).
 */
using System;
using System.Configuration;

namespace Brareza.NS
{
    public static class Server
    {
        public static bool IsPaused
        {
            get { return string.Equals(ConfigurationManager.AppSettings["Brareza.ServerPaused"], "true", StringComparison.OrdinalIgnoreCase); }
        }
    }
}
