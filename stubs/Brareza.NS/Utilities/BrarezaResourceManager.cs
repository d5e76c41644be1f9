/*
 * Stands in for the platform's string lookup (Brareza.NS.Utilities.BrarezaResourceManager): the
 * strings of a page or class come from the resources named after that type, in its own assembly,
 * for the current UI culture.
 */
using System;
using System.Globalization;
using System.Resources;

namespace Brareza.NS.Utilities
{
    public partial class BrarezaResourceManager
    {
        private readonly ResourceManager resourceManager;

        public BrarezaResourceManager(Type type)
        {
            resourceManager = new ResourceManager(type);
        }

        public string GetString(string key)
        {
            return resourceManager.GetString(key, CultureInfo.CurrentUICulture);
        }
    }
}
