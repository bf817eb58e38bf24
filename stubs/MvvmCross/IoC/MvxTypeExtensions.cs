// Stand-in for MvvmCross (MvvmCross.IoC): the type-registration chain used by the app,
// CreatableTypes().EndingWith("Service").AsInterfaces().RegisterAsLazySingleton().
// All interfaces of one implementation share one lazily built instance.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MvvmCross.IoC
{
    public static class MvxTypeExtensions
    {
        // Concrete public classes with a public instance constructor.
        public static IEnumerable<Type> CreatableTypes(this Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray();
            }
            // This stub keeps only public, non-generic classes; MvvmCross keeps any non-abstract
            // type with a public instance constructor, so an internal class with a public
            // constructor is registered there but skipped here.
            return types
                .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters)
                .Where(t => t.IsPublic || t.IsNestedPublic)
                .Where(t => t.GetConstructors(BindingFlags.Public | BindingFlags.Instance).Length > 0);
        }

        public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string endingWith)
            => types.Where(t => t.Name.EndsWith(endingWith, StringComparison.Ordinal));

        public static IEnumerable<ServiceTypeAndImplementationTypePair> AsInterfaces(this IEnumerable<Type> types)
            => types.Select(t => new ServiceTypeAndImplementationTypePair(t.GetInterfaces().ToList(), t));

        public static void RegisterAsLazySingleton(this IEnumerable<ServiceTypeAndImplementationTypePair> pairs)
        {
            foreach (var pair in pairs)
            {
                if (pair.ServiceTypes.Count == 0)
                {
                    continue;
                }
                var implementationType = pair.ImplementationType;
                var shared = new MvxIoCProvider.LazySingleton(() => Mvx.IoCProvider.IoCConstruct(implementationType));
                foreach (var serviceType in pair.ServiceTypes)
                {
                    Mvx.IoCProvider.RegisterSingleton(serviceType, shared.Get);
                }
            }
        }
    }
}
