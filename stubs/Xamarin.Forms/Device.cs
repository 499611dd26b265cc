// Stand-in for Xamarin.Forms: Device (main thread, platform, named sizes) and DependencyService.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    /// <summary>
    /// Imitates Device with fixed Android answers, and DependencyService, which looks up and caches
    /// implementations named by assembly-level DependencyAttribute.
    /// </summary>
    public static class Device
    {
        public const string Android = "Android";
        public const string iOS = "iOS";

        /// <summary>
        /// Always Android here, unlike Xamarin.Forms, which reports the platform the app is running
        /// on.
        /// </summary>
        public static string RuntimePlatform => Android;

        public static void BeginInvokeOnMainThread(Action action)
        {
            Host.Post(action);
        }

        /// <summary>
        /// Ignores the iOS and WinPhone arguments, whereas Xamarin.Forms returns the value for the
        /// running platform.
        /// </summary>
        public static T OnPlatform<T>(T iOS, T Android, T WinPhone)
        {
            return Android;
        }

        /// <summary>
        /// Fixed sizes that ignore the target type, whereas Xamarin.Forms gets them from the
        /// platform.
        /// </summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                default:
                    return 14;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType)
        {
            Implementor = implementorType;
        }

        internal Type Implementor { get; }
    }

    public static class DependencyService
    {
        static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();
        static readonly List<Type> implementors = new List<Type>();
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public static T Get<T>() where T : class
        {
            lock (instances)
            {
                if (instances.TryGetValue(typeof(T), out var instance))
                    return (T)instance;
                var type = Find(typeof(T));
                if (type == null)
                {
                    Scan();
                    type = Find(typeof(T));
                }
                if (type == null)
                    return null;
                instance = Activator.CreateInstance(type, true);
                instances[typeof(T)] = instance;
                return (T)instance;
            }
        }

        static Type Find(Type service)
        {
            return implementors.FirstOrDefault(service.IsAssignableFrom);
        }

        static void Scan()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().ToList();
            foreach (var name in assemblies.ToList().SelectMany(a => a.GetReferencedAssemblies()))
            {
                try
                {
                    assemblies.Add(Assembly.Load(name));
                }
                catch (Exception)
                {
                }
            }
            foreach (var assembly in assemblies.Distinct())
            {
                if (!scanned.Add(assembly))
                    continue;
                foreach (var attribute in assembly.GetCustomAttributes<DependencyAttribute>())
                    implementors.Add(attribute.Implementor);
            }
        }
    }
}
