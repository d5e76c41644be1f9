/*
 * Stands in for the platform's class activator (Brareza.NS.ClassActivator): an instance of the
 * loaded class whose [Guid] is the one asked for, made with its parameterless constructor.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Brareza.NS
{
    public static class ClassActivator
    {
        public static object CreateInstance(Guid classGuid)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a =>
                {
                    try { return a.GetTypes(); }
                    catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
                })
                .FirstOrDefault(t => t.IsClass && !t.IsAbstract && t.IsDefined(typeof(GuidAttribute), false) && t.GUID == classGuid);
            if (type == null)
                throw new TypeLoadException("No class is registered under " + classGuid.ToString("B") + ".");
            return Activator.CreateInstance(type);
        }
    }
}
