// Stand-in for MvvmCross (MvvmCross.IoC): IoC container with singletons, lazy singletons and constructor injection.
// IoCConstruct builds any concrete type with the longest public constructor whose
// parameters all resolve (registered, or optional). Lazy singletons are built once, on first resolve; a failed build is
// not cached. Thread-safe; a dependency cycle throws MvxIoCResolveException instead of overflowing the stack.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.Exceptions;

namespace MvvmCross.IoC
{
    public class MvxIoCProvider : IMvxIoCProvider
    {
        private readonly Dictionary<Type, Func<object>> _resolvers = new Dictionary<Type, Func<object>>();
        private readonly object _lock = new object();

        [ThreadStatic]
        private static HashSet<Type> _building;

        public bool CanResolve(Type type)
        {
            lock (_lock)
            {
                return _resolvers.ContainsKey(type);
            }
        }

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            if (!TryGetResolver(type, out var resolver))
            {
                throw new MvxIoCResolveException($"Failed to resolve type {type.FullName}: nothing is registered for it");
            }
            return resolver();
        }

        public bool TryResolve<T>(out T resolved) where T : class
        {
            var ok = TryResolve(typeof(T), out var value);
            resolved = value as T;
            return ok && resolved != null;
        }

        public bool TryResolve(Type type, out object resolved)
        {
            resolved = null;
            if (!TryGetResolver(type, out var resolver))
            {
                return false;
            }
            resolved = resolver();
            return true;
        }

        public T IoCConstruct<T>() where T : class => (T)IoCConstruct(typeof(T));

        public object IoCConstruct(Type type)
        {
            if (type.IsAbstract || type.IsInterface || type.ContainsGenericParameters)
            {
                throw new MvxIoCResolveException($"Cannot construct {type.FullName}: it is not a concrete type");
            }
            _building ??= new HashSet<Type>();
            if (!_building.Add(type))
            {
                throw new MvxIoCResolveException($"Cannot construct {type.FullName}: dependency cycle");
            }
            try
            {
                var constructors = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                    .OrderByDescending(c => c.GetParameters().Length);
                // This stub falls back to shorter constructors when the longest has a parameter
                // that cannot be resolved; MvvmCross tries only the constructor with the most
                // parameters and throws MvxIoCResolveException.
                foreach (var constructor in constructors)
                {
                    var parameters = constructor.GetParameters();
                    if (!parameters.All(p => CanResolve(p.ParameterType) || p.IsOptional))
                    {
                        continue;
                    }
                    var arguments = parameters
                        .Select(p => CanResolve(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue)
                        .ToArray();
                    try
                    {
                        return constructor.Invoke(arguments);
                    }
                    catch (TargetInvocationException ex) when (ex.InnerException != null)
                    {
                        // This stub rethrows the constructor's own exception with its stack trace,
                        // where MvvmCross wraps it in an MvxIoCResolveException.
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    }
                }
                throw new MvxIoCResolveException(
                    $"Cannot construct {type.FullName}: no public constructor whose parameters are all registered");
            }
            finally
            {
                _building.Remove(type);
            }
        }

        public void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class
            => RegisterSingleton(typeof(TInterface), theObject);

        public void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class
            => RegisterSingleton(typeof(TInterface), () => theConstructor());

        public void RegisterSingleton(Type tInterface, object theObject) => SetResolver(tInterface, () => theObject);

        public void RegisterSingleton(Type tInterface, Func<object> theConstructor)
        {
            var lazy = new LazySingleton(theConstructor);
            SetResolver(tInterface, lazy.Get);
        }

        public TInterface ConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            var instance = (TInterface)IoCConstruct(typeof(TType));
            RegisterSingleton(instance);
            return instance;
        }

        private bool TryGetResolver(Type type, out Func<object> resolver)
        {
            lock (_lock)
            {
                return _resolvers.TryGetValue(type, out resolver);
            }
        }

        private void SetResolver(Type type, Func<object> resolver)
        {
            lock (_lock)
            {
                _resolvers[type] = resolver;
            }
        }

        // Builds its value once, on first use; a constructor that throws leaves it unbuilt so a later call retries.
        internal sealed class LazySingleton
        {
            private readonly object _lock = new object();
            private Func<object> _constructor;
            private object _instance;
            private volatile bool _built;

            public LazySingleton(Func<object> constructor)
            {
                _constructor = constructor;
            }

            public object Get()
            {
                if (_built)
                {
                    return _instance;
                }
                lock (_lock)
                {
                    if (!_built)
                    {
                        _instance = _constructor();
                        _built = true;
                        _constructor = null;
                    }
                    return _instance;
                }
            }
        }
    }
}
