/*
 * Assembly-level attribute, allowed once per assembly, that records a default namespace string to
 * be read back through reflection.
 */
namespace FenriNor
{
    using System;

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    public sealed class AssemblyDefaultNamespaceAttribute : Attribute
    {
        private readonly string m_defaultNamespace;

        public AssemblyDefaultNamespaceAttribute(string defaultNamespace)
        {
            m_defaultNamespace = defaultNamespace;
        }

        public string DefaultNamespace
        {
            get { return m_defaultNamespace; }
        }
    }
}
