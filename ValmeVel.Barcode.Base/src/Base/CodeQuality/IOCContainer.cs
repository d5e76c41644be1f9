/*
 * Keeps a list of registrations, each pairing a lookup type with an object and a life cycle, and
 * answers Resolve by a linear search for an exact type match. Singletons return the stored object.
 * Transients replace the stored object with a fresh instance of its runtime type on each resolve.
 * Duplicate registrations and unknown types raise the two exception types declared here.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValmeVel.Barcode.Base.CodeQuality
{
    public class IOCContainer : IIOCContainer
    {
        readonly IList<RegisteredObject> registeredObjects = new List<RegisteredObject>();

        public void RegisterSingleton<TTypeToResolve>(object Instance)
        {
            Register<TTypeToResolve>(Instance, LifeCycle.Singleton);
        }

        public void Register<TTypeToResolve>(object Instance, LifeCycle lifeCycle)
        {
            // Lookup is by exact type, so registering ILogger does not make BarcodeLogger
            // resolvable, and a second ILogger registration throws.
            if (registeredObjects.FirstOrDefault(o => o.TypeToResolve == typeof(TTypeToResolve)) == null)
                registeredObjects.Add(new RegisteredObject(typeof(TTypeToResolve), Instance, lifeCycle));
            else
                throw new TypeAlreadyRegisteredException(string.Format("Type already registered: {0}",
                    typeof(TTypeToResolve)));
        }

        public TTypeToResolve Resolve<TTypeToResolve>()
        {
            return (TTypeToResolve) ResolveObject(typeof(TTypeToResolve));
        }

        public object Resolve(Type typeToResolve)
        {
            return ResolveObject(typeToResolve);
        }

        private object ResolveObject(Type typeToResolve)
        {
            var registeredObject = registeredObjects.FirstOrDefault(o => o.TypeToResolve == typeToResolve);
            if (registeredObject == null)
                throw new TypeNotRegisteredException(string.Format("Type not registered: {0}", typeToResolve.Name));

            return GetInstance(registeredObject);
        }

        private object GetInstance(RegisteredObject registeredObject)
        {
            // Each transient resolve replaces the stored instance with a new one and returns it,
            // so the object given at registration serves only as a template for its type.
            if (registeredObject.LifeCycle == LifeCycle.Transient)
                registeredObject.CreateInstance();
            return registeredObject.Instance;
        }
    }

    public class RegisteredObject
    {
        public RegisteredObject(Type typeToResolve, object instance, LifeCycle lifeCycle)
        {
            TypeToResolve = typeToResolve;
            Instance = instance;
            LifeCycle = lifeCycle;
        }

        public Type TypeToResolve { get; }
        public object Instance { get; private set; }
        public LifeCycle LifeCycle { get; }

        public void CreateInstance()
        {
            // The instance's runtime type needs a public parameterless constructor, and Instance
            // must be non-null, or this throws.
            Instance = Activator.CreateInstance(Instance.GetType(), false);
        }
    }

    public class TypeAlreadyRegisteredException : Exception
    {
        public TypeAlreadyRegisteredException(string type) : base(type)
        {
        }
    }

    public class TypeNotRegisteredException : Exception
    {
        public TypeNotRegisteredException(string type) : base(type)
        {
        }
    }
}
