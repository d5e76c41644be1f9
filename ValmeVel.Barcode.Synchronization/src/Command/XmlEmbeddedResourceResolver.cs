using System;
using System.Xml;
using System.Reflection;

namespace ValmeVel.Barcode.Synchronization.Command
{
    /// <summary>
    /// Serves XML includes from embedded resources, matching only the last URI segment with the
    /// base namespace prefixed.
    /// </summary>
    public class XmlEmbeddedResourceResolver : XmlUrlResolver
    {
        Assembly m_assembly;
        string m_baseNamespace = string.Empty;

        public XmlEmbeddedResourceResolver(Assembly assembly, string baseNamespace)
        {
            m_assembly = assembly;
            if (baseNamespace == null)
            {
                m_baseNamespace = string.Empty;
            }
            else
            {
                // The base namespace always ends in exactly one '.', so "A.B." and "A.B" both give
                // the prefix "A.B.".
                m_baseNamespace = baseNamespace.Trim().TrimEnd(System.Type.Delimiter) + System.Type.Delimiter;
            }
        }

        public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
        {
            // A missing resource gives null rather than an exception.
            return m_assembly.GetManifestResourceStream(m_baseNamespace + absoluteUri.Segments[absoluteUri.Segments.Length - 1]);
        }
    }
}
