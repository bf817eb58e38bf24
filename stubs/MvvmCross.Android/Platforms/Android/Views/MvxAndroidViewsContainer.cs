// Stand-in for MvvmCross (MvvmCross.Platforms.Android.Views): which view shows which view model.
// A view is a concrete activity or support fragment implementing IMvxView in one of the view assemblies. Its view
// model type is the type of its most derived `ViewModel` property (MvxActivity<T>, MvxFragment<T>, or a project base
// that hides it with `new T ViewModel`); a view whose ViewModel is the plain IMvxViewModel (non-generic MvxActivity)
// is matched by name: XView -> XViewModel (else X -> XViewModel), looked up in the loaded assemblies.
// When two views show the same view model the first found (assembly order, then type order) wins.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Android.Views
{
    public class MvxAndroidViewsContainer
    {
        private static readonly ConcurrentDictionary<Type, Type> ViewModelTypeCache = new ConcurrentDictionary<Type, Type>();
        private readonly Dictionary<Type, Type> _viewsByViewModel = new Dictionary<Type, Type>();

        public MvxAndroidViewsContainer(IEnumerable<Assembly> viewAssemblies)
        {
            ViewAssemblies = viewAssemblies.Where(a => a != null).Distinct().ToList();
            foreach (var viewType in ViewAssemblies.SelectMany(LoadableTypes).Where(IsViewType))
            {
                var viewModelType = GetViewModelType(viewType);
                if (viewModelType != null && !_viewsByViewModel.ContainsKey(viewModelType))
                {
                    _viewsByViewModel.Add(viewModelType, viewType);
                }
            }
        }

        public IReadOnlyList<Assembly> ViewAssemblies { get; }

        // The view for a view model type (or for its nearest base type that has one); null when there is none.
        public Type GetViewType(Type viewModelType)
        {
            for (var type = viewModelType; type != null && type != typeof(object); type = type.BaseType)
            {
                if (_viewsByViewModel.TryGetValue(type, out var viewType))
                {
                    return viewType;
                }
            }
            return null;
        }

        // The view model type a view shows (see the header); null when none is found.
        public static Type GetViewModelType(Type viewType)
        {
            return viewType == null ? null : ViewModelTypeCache.GetOrAdd(viewType, FindViewModelType);
        }

        private static Type FindViewModelType(Type viewType)
        {
            for (var type = viewType; type != null && type != typeof(object); type = type.BaseType)
            {
                var property = type.GetProperty("ViewModel", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property == null)
                {
                    continue;
                }
                var propertyType = property.PropertyType;
                if (propertyType != typeof(IMvxViewModel)
                    && typeof(IMvxViewModel).IsAssignableFrom(propertyType)
                    && !propertyType.ContainsGenericParameters)
                {
                    return propertyType;
                }
                break;
            }
            var name = viewType.Name.EndsWith("View", StringComparison.Ordinal) ? viewType.Name + "Model" : viewType.Name + "ViewModel";
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(LoadableTypes)
                .FirstOrDefault(t => t.Name == name && !t.IsAbstract && typeof(IMvxViewModel).IsAssignableFrom(t));
        }

        private static bool IsViewType(Type type)
        {
            return type.IsClass
                && !type.IsAbstract
                && !type.ContainsGenericParameters
                && typeof(IMvxView).IsAssignableFrom(type)
                && (typeof(Activity).IsAssignableFrom(type) || typeof(global::Android.Support.V4.App.Fragment).IsAssignableFrom(type));
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }
    }
}
