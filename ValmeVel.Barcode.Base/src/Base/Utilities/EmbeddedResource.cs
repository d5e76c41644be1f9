/*
 * Opens a resource embedded in an assembly, where the resource name is the assembly's simple name
 * followed by a dot and the given name.
 */
using System;
using System.IO;
using System.Reflection;
using Brareza.NS.Logging;

namespace ValmeVel.Barcode.Base.Utilities
{
    public class EmbeddedResource
    {
        public static Stream Get(Assembly assembly, string resourceName)
        {
            // Example: assembly "Foo" and name "Data.xml" give "Foo.Data.xml".
            string fullResourceName = assembly.GetName().Name + "." + resourceName;
            Stream stream = null;
            try
            {
                // Returns null rather than throwing when no resource has that name, so callers
                // must check the result. The caller owns the returned stream and must dispose it.
                stream = assembly.GetManifestResourceStream(fullResourceName);
            }
            catch (Exception e)
            {
                var errorMessage = "Could not load embedded resource [" + fullResourceName + "] from assembly.";
                EventLog.ReportException(errorMessage, e);
                throw new ApplicationException(errorMessage, e);
            }

            return stream;
        }
    }
}
