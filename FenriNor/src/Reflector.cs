/*
 * Resolves the application's entry assembly and its folder, then loads localized strings and
 * manifest resource streams from it or from an assembly named by a compact namespace spec. It also
 * caches reflection lookups of types and members in process-wide dictionaries. SetEntryAssembly
 * must run first; until then GetEntryAssembly and GetApplicationStartupPath return null, and the
 * resource methods that fall back to the entry assembly fail. GetFullyQualifiedNamespace splits a
 * spec such as "Ns[Assembly,Version,Culture,Token]" into a default namespace and an assembly
 * display name, which the resource and type-name methods build on. The caches are plain
 * dictionaries with no locking, keyed by type name or by "TypeFullName:member".
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using System.Resources;
using System.Globalization;

namespace FenriNor
{
    /// <summary>
    ///     Manage additional Assembly operation include enhanced GetManifestResourceStream capability.
    /// </summary>
    /// <remarks>
    ///     Reflector class is contain some reflection functions familier to toolbox design assembly.
    /// </remarks>
    public static class Reflector
    {

        #region Constants

        /// <summary>
        /// Prefix of a CodeBase that is a file URI and must be turned into a local path before
        /// taking its directory.
        /// </summary>
        private const string FILE_PROTOCOL = "file:";
        /// <summary>
        /// Joins a type's full name and a member name into a member-cache key, e.g.
        /// "System.String:Length".
        /// </summary>
        private const string TYPE_KEY_SEPARATOR = ":";

        // namespace separators
        private static readonly char[] NAMESPACE_SEPARATORS = { '[', ',', ']' };

        #endregion

        #region Static members

        /// <summary>
        /// Set only by SetEntryAssembly; stays null until that call.
        /// </summary>
        private static Assembly s_entryAssembly;
        /// <summary>
        /// Folder holding the entry assembly, derived from its CodeBase in SetEntryAssembly.
        /// </summary>
        private static string s_entryAssemblyPath;

        #endregion

        #region Private methods

        private static void CacheEntryAssembly()
        {
            Assembly entryAssembly = s_entryAssembly;
            if (entryAssembly != null)
            {
                return;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        ///     Get the entry assembly of application.
        /// </summary>
        /// <returns>
        ///     returns the entry assembly or null
        /// on failure.
        /// </returns>
        ///
        public static Assembly GetEntryAssembly()
        {
            // The value returned is whatever SetEntryAssembly last stored.
            CacheEntryAssembly();
            return s_entryAssembly;
        }

        internal static void SetEntryAssembly(Assembly assembly)
        {
            s_entryAssembly = assembly;
            if (s_entryAssembly != null)
            {
                s_entryAssemblyPath = s_entryAssembly.GetName(false).CodeBase;
                // Only file: URIs are converted; any other CodeBase goes to GetDirectoryName
                // unchanged.
                if (s_entryAssemblyPath.StartsWith(FILE_PROTOCOL))
                    s_entryAssemblyPath = new Uri(s_entryAssemblyPath).LocalPath;
                s_entryAssemblyPath = Path.GetDirectoryName(s_entryAssemblyPath);
            }
        }
        /// <summary>
        ///     Get the application startup.
        /// </summary>
        /// <returns>
        ///     Returns: 
        ///     - null if no entry assembly was set, otherwise the 
        /// default startup path
        /// </returns>
        public static string GetApplicationStartupPath()
        {
            CacheEntryAssembly();
            return s_entryAssemblyPath;
        }

        public static string GetDefaultNamespace()
        {
            // With no entry assembly set, the overload below is called with null and throws when
            // it reads attributes.
            return GetDefaultNamespace(GetEntryAssembly());
        }

        /// <summary>
        /// Reads the first AssemblyDefaultNamespaceAttribute, including inherited ones; with none
        /// it returns an empty string, which GetStringResource turns into ".Properties.Resources".
        /// </summary>
        public static string GetDefaultNamespace(Assembly assembly)
        {
            object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyDefaultNamespaceAttribute), true);

            if (attributes.Length > 0)
            {
                return ((AssemblyDefaultNamespaceAttribute)attributes[0]).DefaultNamespace;
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets a localized string resource.
        /// </summary>
        /// <param name="resourceName">The name of the string resource.</param>
        public static string GetStringResource(string resourceName)
        {
            return GetStringResource(resourceName, null);
        }

        /// <summary>
        /// The resource set is chosen in one of two ways. With a spec, its namespace part becomes
        /// the ResourceManager base name. Without one, resourceName is split at its last dot:
        /// "App.Strings.Title" gives base "App.Strings" and key "Title", while "Title" alone gives
        /// an empty base and key "Title". With a spec, the assembly is loaded by the display name
        /// built from it; without one, the entry assembly is searched.
        /// </summary>
        public static string GetStringResource(string resourceName, string assemblyNamespace)
        {
            Assembly assembly; string assemblyName; string assemblyDefaultNamespace = null; int index;
            if (assemblyNamespace != null && assemblyNamespace.Length > 0)
            {
                assemblyDefaultNamespace = GetFullyQualifiedNamespace(assemblyNamespace, out assemblyName);
                assembly = System.Reflection.Assembly.Load(assemblyName);
            }
            else
            {
                index = resourceName.LastIndexOf('.');
                // When there is no dot, index is -1, so the base is empty and Substring(index + 1)
                // keeps the whole name as the key.
                assemblyDefaultNamespace = resourceName.Substring(0, (index == -1) ? 0 : index);
                assembly = GetEntryAssembly();  // assume resource located in current entry assembly
                assemblyName = assembly.GetName().Name;
                resourceName = resourceName.Substring(index + 1);
            }

            if (assemblyDefaultNamespace == null || assemblyDefaultNamespace.Length == 0)
            {
                // An empty base falls back to the generated resources class, e.g. default
                // namespace "Tool" gives "Tool.Properties.Resources".
                assemblyDefaultNamespace = GetDefaultNamespace(assembly) + ".Properties.Resources";
            }

            string resourceString = null;
            try
            {
                ResourceManager manager = new ResourceManager(assemblyDefaultNamespace, assembly);
                // Looks up the key for the current UI culture, using ResourceManager's fallback to
                // parent cultures.
                resourceString = manager.GetString(resourceName, CultureInfo.CurrentUICulture);
            }
            catch (Exception exception)
            {
                // Any failure in the ResourceManager, such as a missing resource set, is rethrown
                // as ArgumentException naming the base, the key and the assembly.
                throw new ArgumentException(string.Format(
                    "Unable to load string resource '{0}.{1}' from assembly '{2}'.",
                    assemblyDefaultNamespace, resourceName, assemblyName), exception);
            }

            // A key that is absent returns null instead of throwing, so it gets the same
            // ArgumentException.
            if (resourceString == null)
            {
                throw new ArgumentException(string.Format(
                    "Unable to load string resource '{0}.{1}' from assembly '{2}'.",
                    assemblyDefaultNamespace, resourceName, assemblyName));
            }

            return resourceString;
        }

        /// <summary>
        /// With a spec, the assembly is loaded by the display name built from it, and the resource
        /// name is prefixed with its namespace: spec "Tool.Images[Tool.Images]" and "logo.png" give
        /// "Tool.Images.logo.png". Without a spec, the name is used as given against the entry
        /// assembly. The caller owns the returned stream and must dispose it.
        /// </summary>
        public static Stream GetEmbeddedResource(string resourceName, string assemblyNamespace)
        {
            Assembly assembly; string assemblyName;
            if (assemblyNamespace != null && assemblyNamespace.Length > 0)
            {
                string assemblyDefaultNamespace = GetFullyQualifiedNamespace(assemblyNamespace, out assemblyName);
                // Assembly.Load runs outside the try block, so a name it cannot resolve throws its
                // own exception without being wrapped.
                assembly = System.Reflection.Assembly.Load(assemblyName);
                resourceName = assemblyDefaultNamespace + '.' + resourceName;
            }
            else
            {
                assembly = GetEntryAssembly();  // assume resource located in current entry assembly
                assemblyName = assembly.GetName().Name;
            }

            Stream resource = null;
            try
            {
                resource = assembly.GetManifestResourceStream(resourceName);
            }
            catch (Exception exception)
            {
                throw new ArgumentException(string.Format(
                    "Unable to load embedded resource '{0}' from assembly '{1}'.",
                    resourceName, assemblyName), exception);
            }

            // GetManifestResourceStream returns null for an unknown name; that case becomes an
            // ArgumentException.
            if (resource == null)
            {
                throw new ArgumentException(string.Format(
                    "Unable to load embedded resource '{0}' from assembly '{1}'.",
                    resourceName, assemblyName));
            }

            return resource;
        }



        #region Cached type and member functions

        /// <summary>
        /// Maps the name passed to GetType to its resolved Type; a null result is stored as well,
        /// so names that fail to resolve are not searched again.
        /// </summary>
        private static readonly Dictionary<string, Type> s_typeCache = new Dictionary<string, Type>();
        /// <summary>
        /// Maps "TypeFullName:memberName" to the member found. The lookup flags are not part of the
        /// key, so the first lookup for a name decides what later callers get.
        /// </summary>
        private static readonly Dictionary<string, MemberInfo> s_typeMemberCache = new Dictionary<string, MemberInfo>();

        public static readonly Type ObjectType = typeof(object);
        public static readonly Type StringType = typeof(string);
        public static readonly Type IntType = typeof(int);

        /// <summary>
        /// True only when the first member found under that name is a property, public and either
        /// instance or static. Fields and methods give false, and a null instance throws.
        /// </summary>
        public static bool HasProperty(object instance, string propertyName)
        {
            MemberInfo member;

            return
                GetTypeMember(
                    instance.GetType(),
                    propertyName,
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static,
                    out member) && member != null && member.MemberType == MemberTypes.Property;
        }

        /// <summary>
        /// Determines whether type is comparisonType by testing inheritance chain.
        /// </summary>
        /// <param name="type">The type to test.</param>
        /// <param name="comparisonType">Type is comparison type.</param>
        /// <returns>True if type is comparisonType otherwise False.</returns>
        public static bool Is(Type type, Type comparisonType)
        {
            // The argument order is reversed for IsAssignableFrom: Is(typeof(string),
            // typeof(object)) is true, and so is a type compared with an interface it implements.
            return comparisonType.IsAssignableFrom(type);
        }

        public static bool Is(Type type, Type comparisonType, bool nullable)
        {
            // With nullable set, a null comparisonType gives false instead of an exception.
            if (nullable && comparisonType == null)
                return false;
            return Is(type, comparisonType);
        }

        /// <summary>
        /// Gives every type above object, base-most first: for Form the result is
        /// MarshalByRefObject, Component, Control, ScrollableControl, ContainerControl, Form.
        /// </summary>
        public static Type[] GetInheritanceChain(Type type)
        {
            return GetInheritanceChainRange(type, ObjectType, true);
        }

        /// <summary>
        /// Walks from type up to baseType, excluding baseType, and inserts each type at the front
        /// so the result runs from just below baseType down to type. With inclusive false the start
        /// is type.BaseType, so type itself is dropped. The result is empty when type is not a
        /// subclass of baseType, including when the two are equal.
        /// </summary>
        public static Type[] GetInheritanceChainRange(Type type, Type baseType, bool inclusive)
        {
            List<Type> chain = new List<Type>();

            if (type.IsSubclassOf(baseType))
            {
                // add type if inclusive
                if (!inclusive)
                    type = type.BaseType;

                while (type != baseType)
                {
                    chain.Insert(0, type);
                    type = type.BaseType;
                }
            }

            return chain.ToArray();
        }

        private static string GetFullyQualifiedNamespace(string assemblyNamespace, out string assemblyName)
        {
            if (assemblyNamespace == null || assemblyNamespace.Length == 0)
                throw new ArgumentNullException("assemblyNamespace");

            string[] nsComponents = assemblyNamespace.Replace(" ", string.Empty).Split(NAMESPACE_SEPARATORS);
            int count = nsComponents.Length - 1;
            string defaultNamespace = nsComponents[0];
            // Slot 1 is read only when count exceeds 1, that is, only when the spec has a
            // bracketed part.
            assemblyName = count > 1 ? nsComponents[1] : string.Empty;

            StringBuilder builder = new StringBuilder(assemblyName != string.Empty ? assemblyName : defaultNamespace);

            if (count > 2)
            {
                string version = nsComponents[2];
                if (version.Length > 0)
                    builder.Append(", Version=").Append(version);

                if (count > 3)
                {
                    string culture = nsComponents[3];
                    // An empty culture slot is written as neutral, not left out.
                    builder.Append(", Culture=").Append((culture != string.Empty) ? culture : "neutral");

                    if (count > 4)
                    {
                        string key = nsComponents[4];
                        if (key.Length > 0)
                            builder.Append(", PublicKeyToken=").Append(key);
                    }
                }
            }

            // Replaces the bare assembly name in the out parameter with the full display name.
            assemblyName = builder.ToString();  // finalize string

            return defaultNamespace;
        }

        /// <summary>
        /// Builds an assembly-qualified type name: "Tool.Ui[Tool]" and "MainForm" give
        /// "Tool.Ui.MainForm, Tool". A namespace ending in '+' joins a nested type without a dot,
        /// so "Tool.Ui.Outer+" and "Inner" give "Tool.Ui.Outer+Inner". Empty inputs return null.
        /// </summary>
        public static string GetQualifiedTypeName(string assemblyNamespace, string typeName)
        {
            if (assemblyNamespace == null || assemblyNamespace.Length == 0 || typeName == null || typeName.Length == 0)
            {
                return null;
            }

            string assemblyName;
            StringBuilder builder = new StringBuilder(GetFullyQualifiedNamespace(assemblyNamespace, out assemblyName));

            // support both types and nested types
            if (builder[builder.Length - 1] != '+')
                builder.Append(".");
            builder.Append(typeName);

            // Without brackets, the assembly name equals the namespace, so "Tool.Ui" gives
            // "Tool.Ui.MainForm, Tool.Ui".
            if (assemblyName.Length > 0)
                builder.Append(", ").Append(assemblyName);

            return builder.ToString();
        }

        public static void SetDoubleBuffered(System.Windows.Forms.Control c)
        {
            //Taxes/validation elements do not work correctly with DoubleBuffered settted in TerminalServerSession mode
            if (SystemInformation.TerminalServerSession)
            {
                return;
            }
            // Control.DoubleBuffered is protected, so it can only be set through reflection with
            // NonPublic | Instance.
            PropertyInfo aProp = typeof(System.Windows.Forms.Control).GetProperty("DoubleBuffered", BindingFlags.NonPublic | BindingFlags.Instance);
            aProp.SetValue(c, true, null);
        }
        #region Reflection functions

        /// <summary>
        /// Type.GetType resolves a name that is not assembly-qualified only in the calling assembly
        /// and mscorlib. Both hits and null misses are cached under the exact string given.
        /// </summary>
        public static Type GetType(string typeName)
        {
            Type type;

            if (!s_typeCache.TryGetValue(typeName, out type)) // no per-thread storage to reduce memory
            {
                type = Type.GetType(typeName);
                s_typeCache.Add(typeName, type);
            }

            return type;
        }

        public static void AddType(Type type)
        {
            // Seeds the type cache under FullName; Dictionary.Add throws if that name is already
            // cached.
            s_typeCache.Add(type.FullName, type);
        }

        /// <summary>
        /// Resolves the property once per type and name, then reads it through its getter; instance
        /// may be null for a static property. A property that is not found is not cached, so each
        /// later miss searches again.
        /// </summary>
        public static bool GetPropertyValue(Type type, string propertyName, BindingFlags flags, object instance, out object value)
        {
            // qualified name using property name
            string name = type.FullName + TYPE_KEY_SEPARATOR + propertyName;

            MemberInfo member;
            PropertyInfo info;
            if (s_typeMemberCache.TryGetValue(name, out member))
                info = member as PropertyInfo;
            else
            {
                info = type.GetProperty(propertyName, flags);
                if (info == null)
                {
                    value = null;
                    return false;
                }

                s_typeMemberCache.Add(name, info);
            }

            if (info == null)
            {
                value = null;
                return false;
            }

            value = info.GetValue(instance, null);
            return true;
        }

        /// <summary>
        /// Like the overload above, but it also requires the property type to be assignable to
        /// constraint; passing typeof(object) accepts any property. The constraint is checked only
        /// when the property is not yet cached.
        /// </summary>
        public static bool GetPropertyValue(Type type, string propertyName, BindingFlags flags, Type constraint, object instance, out object value)
        {
            // qualified name using property name
            string name = type.FullName + TYPE_KEY_SEPARATOR + propertyName;

            MemberInfo member;
            PropertyInfo info;
            if (s_typeMemberCache.TryGetValue(name, out member))
                info = member as PropertyInfo;
            else
            {
                info = type.GetProperty(propertyName, flags);
                if (info == null || !constraint.IsAssignableFrom(info.PropertyType))
                {
                    value = null;
                    return false;
                }

                s_typeMemberCache.Add(name, info);
            }

            if (info == null)
            {
                value = null;
                return false;
            }

            value = info.GetValue(instance, null);
            return true;
        }

        /// <summary>
        /// Resolves the property through the same cache as GetPropertyValue, then assigns the value
        /// through the property's setter.
        /// </summary>
        public static void SetPropertyValue(Type type, string propertyName, BindingFlags flags, object instance, object value)
        {
            // qualified name using property name
            string name = type.FullName + TYPE_KEY_SEPARATOR + propertyName;

            MemberInfo member;
            PropertyInfo info;
            if (s_typeMemberCache.TryGetValue(name, out member))
                info = member as PropertyInfo;
            else
            {
                info = type.GetProperty(propertyName, flags);
                if (info != null)
                    s_typeMemberCache.Add(name, info);
            }

            info.SetValue(instance, value, null);
        }
    
        /// <summary>
        /// Resolves the event through the member cache under "TypeFullName:eventName" and
        /// subscribes handler on instance.
        /// </summary>
        public static void AddEventHandler(Type type, string eventName, BindingFlags flags, object instance, Delegate handler)
        {
            // qualified name using event name
            string name = type.FullName + TYPE_KEY_SEPARATOR + eventName;

            MemberInfo member;
            EventInfo info;
            if (s_typeMemberCache.TryGetValue(name, out member))
                info = member as EventInfo;
            else
            {
                info = type.GetEvent(eventName, flags);
                if (info != null)
                    s_typeMemberCache.Add(name, info);
            }

            info.AddEventHandler(instance, handler);
        }

        /// <summary>
        /// When GetMember finds several members under one name, such as overloads, the first is
        /// kept and cached. It returns false only when none exists, and misses are not cached.
        /// </summary>
        internal static bool GetTypeMember(Type type, string memberName, BindingFlags flags, out MemberInfo member)
        {
            string name = type.FullName + TYPE_KEY_SEPARATOR + memberName;

            if (!s_typeMemberCache.TryGetValue(name, out member))
            {
                MemberInfo[] members = type.GetMember(memberName, flags);
                if (members.Length == 0)
                {
                    member = null;
                    return false;
                }

                member = members[0];
                s_typeMemberCache.Add(name, member);
            }

            return true;
        }

        /// <summary>
        /// Seeds the member cache under the declaring type's full name and the member name; a
        /// duplicate key throws.
        /// </summary>
        public static void AddMember(MemberInfo member)
        {
            //qualified name using property name
            string name = member.DeclaringType.FullName + TYPE_KEY_SEPARATOR + member.Name;
            s_typeMemberCache.Add(name, member);
        }

        #endregion

        #endregion
        #endregion

    }
}
