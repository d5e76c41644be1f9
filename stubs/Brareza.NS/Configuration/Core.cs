/*
 * Stands in for the platform's core settings (Brareza.NS.Configuration.Core): this server's own
 * resource Guid, from the appSetting "Brareza.NSResourceGuid" when set, and the Guid of the
 * fallback string table that name lookups end in.
 */
using System;
using System.Configuration;

namespace Brareza.NS.Configuration
{
    public static class Core
    {
        public static readonly Guid NSLocalizationFallbackGuid = new Guid("3f2a7c1e-5b4d-4e8a-9c6f-1d2e3f4a5b6c");

        private static readonly Guid defaultNSResourceGuid = new Guid("b7e4c2a9-1f3d-4a6b-8e5c-9d0f1a2b3c4d");

        public static Guid NSResourceGuid
        {
            get
            {
                string setting = ConfigurationManager.AppSettings["Brareza.NSResourceGuid"];
                return string.IsNullOrEmpty(setting) ? defaultNSResourceGuid : new Guid(setting);
            }
        }
    }
}
