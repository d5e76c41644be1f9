/*
 * Stands in for the platform's impersonation helper (Brareza.NS.Utilities.Impersonate). Here the
 * web application already runs as the account that owns its folders, so running "as the service
 * account" keeps the current identity; the returned scope has nothing to undo.
 */
using System;

namespace Brareza.NS.Utilities
{
    public class Impersonate : IDisposable
    {
        public static IDisposable ImpersonateAsSvc()
        {
            return new Impersonate();
        }

        public void Dispose()
        {
        }
    }
}
