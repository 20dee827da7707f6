// Stand-in for SRDebugger's SRF library (namespaces SRF, SRF.Service): the Transform.DestroyChildren extension
// and the service registry, both as the game calls them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace SRF
{
    public static class SRFTransformExtensions
    {
        // Destroys every child GameObject (at the end of the frame, as Object.Destroy does).
        public static void DestroyChildren(this Transform t)
        {
            for (int i = t.childCount - 1; i >= 0; i--) UnityEngine.Object.Destroy(t.GetChild(i).gameObject);
        }
    }
}

namespace SRF.Service
{
    public static class SRServiceManager
    {
        static readonly List<Assembly> assemblies = new List<Assembly> { typeof(SRServiceManager).Assembly };
        static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        // Makes the service implementations of the assembly that holds T available to GetService.
        public static void RegisterAssembly<T>()
        {
            if (!assemblies.Contains(typeof(T).Assembly)) assemblies.Add(typeof(T).Assembly);
        }

        // Returns the one instance of the first concrete class implementing T, created on first use.
        public static T GetService<T>() where T : class
        {
            if (services.TryGetValue(typeof(T), out object s)) return (T)s;
            Type impl = assemblies.SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => typeof(T).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null);
            if (impl == null) return null;
            T service = (T)Activator.CreateInstance(impl);
            services[typeof(T)] = service;
            return service;
        }
    }
}
