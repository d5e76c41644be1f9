/*
 * Stands in for the platform's per-user settings (Brareza.NS.UI.Controls.UserSettings): a value
 * kept per signed-in user (Thread.CurrentPrincipal's name) and setting Guid, in memory.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Brareza.NS.UI.Controls
{
    public static class UserSettings
    {
        private static readonly Dictionary<string, object> settings = new Dictionary<string, object>();

        public static object LoadSettings(Guid settingId)
        {
            lock (settings)
            {
                object value;
                return settings.TryGetValue(Key(settingId), out value) ? value : null;
            }
        }

        public static void SaveSettings(Guid settingId, object value)
        {
            lock (settings)
            {
                settings[Key(settingId)] = value;
            }
        }

        private static string Key(Guid settingId)
        {
            return Thread.CurrentPrincipal.Identity.Name + "|" + settingId;
        }
    }
}
