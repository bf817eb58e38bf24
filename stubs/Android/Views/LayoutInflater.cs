// Stand-in for Mono.Android (Android.Views.LayoutInflater): inflates `layout/<name>.xml`, embedded in the app
// assembly, for a layout id of the app's Resource.Layout (or of Android.Resource.Layout).
// Element name -> view class: a name with dots is a full type name, matched case-insensitively against the loaded
// assemblies; a plain name is looked up in Android.Widget, Android.Views, Android.Webkit. `<include layout=.../>`
// inlines another layout, `<merge>` adds its children to the root. A view is created with its
// (Context, IAttributeSet) constructor, else (Context); the view constructors apply android:id, text, hint,
// visibility, enabled, checked and src. Factory2/Factory, when set, are asked first (as MvvmCross binding does).
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Internal;
using Android.Util;

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        internal const string AndroidNamespace = XmlAttributeSet.AndroidNamespace;

        private static readonly ConcurrentDictionary<string, Type> ViewTypes = new ConcurrentDictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        private static readonly string[] PlainNamePrefixes = { "Android.Widget.", "Android.Views.", "Android.Webkit." };

        public LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public IFactory Factory { get; set; }

        public IFactory2 Factory2 { get; set; }

        public static LayoutInflater From(Context context)
        {
            // A missing service throws InvalidOperationException here, unlike the library, which
            // throws an AssertionError.
            return (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService)
                ?? throw new InvalidOperationException("LayoutInflater not found.");
        }

        public virtual LayoutInflater CloneInContext(Context newContext)
        {
            return new LayoutInflater(newContext) { Factory = Factory, Factory2 = Factory2 };
        }

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var (table, name, document) = LoadLayout(resource);
            var element = document.Root;
            if (element.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot)
                {
                    throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                }

                InflateChildren(element, root, table, name);
                return root;
            }

            var attrs = new XmlAttributeSet(element, table, name);
            var view = CreateViewFromTag(root, element.Name.LocalName, attrs);
            InflateChildren(element, view, table, name);
            if (root == null)
            {
                // A view inflated without a root gets layout parameters from its attributes here,
                // unlike the library, which leaves LayoutParameters null when root is null.
                view.LayoutParameters ??= new ViewGroup.LayoutParams(Context, attrs);
                return view;
            }

            var layoutParams = new ViewGroup.LayoutParams(Context, attrs);
            if (attachToRoot)
            {
                root.AddView(view, layoutParams);
                return root;
            }

            view.LayoutParameters = layoutParams;
            return view;
        }

        // Creates the view for an element name (see the header for the name rule).
        public View CreateView(string name, string prefix, IAttributeSet attrs)
        {
            var type = FindViewType(prefix == null ? name : prefix + name)
                ?? throw new InflateException($"{Describe(attrs)}: no view class '{name}'.");
            return Construct(type, attrs);
        }

        private View CreateViewFromTag(View parent, string name, XmlAttributeSet attrs)
        {
            if (name == "view")
            {
                name = attrs.GetAttributeValue(null, "class") ?? name;
            }

            var view = Factory2?.OnCreateView(parent, name, Context, attrs) ?? Factory?.OnCreateView(name, Context, attrs);
            return view ?? CreateView(name, null, attrs);
        }

        private void InflateChildren(XElement element, View parent, ResourceTable table, string layoutName)
        {
            foreach (var child in element.Elements())
            {
                var tag = child.Name.LocalName;
                // Both elements are skipped: requestFocus gives no focus and tag sets no tag,
                // unlike the library, which applies them.
                if (tag == "requestFocus" || tag == "tag")
                {
                    continue;
                }

                if (parent is not ViewGroup group)
                {
                    throw new InflateException($"layout/{layoutName}.xml: <{element.Name.LocalName}> is not a ViewGroup and cannot hold <{tag}>.");
                }

                if (tag == "include")
                {
                    Include(child, group, table, layoutName);
                    continue;
                }

                if (tag == "merge")
                {
                    throw new InflateException($"layout/{layoutName}.xml: <merge /> must be the root element.");
                }

                var attrs = new XmlAttributeSet(child, table, layoutName);
                var view = CreateViewFromTag(group, tag, attrs);
                InflateChildren(child, view, table, layoutName);
                group.AddView(view, new ViewGroup.LayoutParams(Context, attrs));
            }
        }

        private void Include(XElement include, ViewGroup parent, ResourceTable table, string layoutName)
        {
            var includeAttrs = new XmlAttributeSet(include, table, layoutName);
            var reference = include.Attribute("layout")?.Value
                ?? throw new InflateException($"{includeAttrs.PositionDescription}: <include> needs layout=\"@layout/...\".");
            var id = includeAttrs.ResolveReference(reference)
                ?? throw new InflateException($"{includeAttrs.PositionDescription}: no layout {reference} in the Resource class.");
            var (includedTable, includedName, document) = LoadLayout(id);
            var root = document.Root;
            if (root.Name.LocalName == "merge")
            {
                InflateChildren(root, parent, includedTable, includedName);
                return;
            }

            var attrs = new XmlAttributeSet(root, includedTable, includedName);
            var view = CreateViewFromTag(parent, root.Name.LocalName, attrs);
            InflateChildren(root, view, includedTable, includedName);
            var includeId = includeAttrs.ResolveReference(includeAttrs.Android("id"));
            if (includeId != null)
            {
                view.Id = includeId.Value;
            }

            var visibility = includeAttrs.Android("visibility");
            if (visibility != null)
            {
                view.Visibility = ViewAttributes.ParseVisibility(visibility);
            }

            var layoutParams = include.Attribute(XName.Get("layout_width", AndroidNamespace)) != null
                ? new ViewGroup.LayoutParams(Context, includeAttrs)
                : new ViewGroup.LayoutParams(Context, attrs);
            parent.AddView(view, layoutParams);
        }

        private (ResourceTable Table, string Name, XDocument Document) LoadLayout(int resource)
        {
            var table = ResourceTable.Resolve("Layout", resource, Context)
                ?? throw new Android.Content.Res.Resources.NotFoundException($"Resource ID #0x{resource:x} is not a layout of the app's Resource class.");
            var name = table.NameOf("Layout", resource);
            var document = table.LoadLayout(name)
                ?? throw new Android.Content.Res.Resources.NotFoundException($"layout/{name}.xml is not embedded in {table.Assembly.GetName().Name}.");
            return (table, name, document);
        }

        private View Construct(Type type, IAttributeSet attrs)
        {
            try
            {
                var withAttrs = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
                if (withAttrs != null)
                {
                    return (View)withAttrs.Invoke(new object[] { Context, attrs });
                }

                // The library requires the (Context, IAttributeSet) constructor and fails without
                // it; here a (Context) constructor also works, and the attributes are then applied
                // through ViewAttributes.Apply.
                var plain = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context) }, null)
                    ?? throw new InflateException($"{Describe(attrs)}: {type.FullName} has no (Context, IAttributeSet) or (Context) constructor.");
                var view = (View)plain.Invoke(new object[] { Context });
                if (attrs is XmlAttributeSet xml)
                {
                    ViewAttributes.Apply(view, xml);
                }

                return view;
            }
            catch (TargetInvocationException e)
            {
                throw new InflateException($"{Describe(attrs)}: error inflating class {type.FullName}: {e.InnerException?.Message}", e.InnerException);
            }
        }

        private static string Describe(IAttributeSet attrs) => attrs?.PositionDescription ?? "layout";

        private static Type FindViewType(string name)
        {
            if (ViewTypes.TryGetValue(name, out var cached))
            {
                return cached;
            }

            Type type = null;
            if (name.Contains('.'))
            {
                type = FindType(name);
            }
            else
            {
                foreach (var prefix in PlainNamePrefixes)
                {
                    // Only the assembly that declares View is searched, case is ignored, and
                    // Android.App is not among the prefixes, unlike the library's case-sensitive
                    // lookup in android.widget, android.webkit, android.app and then android.view.
                    var candidate = typeof(View).Assembly.GetType(prefix + name, false, true);
                    if (candidate != null && typeof(View).IsAssignableFrom(candidate))
                    {
                        type = candidate;
                        break;
                    }
                }
            }

            if (type != null)
            {
                ViewTypes[name] = type;
            }

            return type;
        }

        private static Type FindType(string fullName)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                {
                    continue;
                }

                var type = assembly.GetType(fullName, false, true);
                if (type != null && typeof(View).IsAssignableFrom(type))
                {
                    return type;
                }
            }

            return null;
        }

        public interface IFactory : Android.Runtime.IJavaObject
        {
            View OnCreateView(string name, Context context, IAttributeSet attrs);
        }

        public interface IFactory2 : IFactory
        {
            View OnCreateView(View parent, string name, Context context, IAttributeSet attrs);
        }
    }

    public class InflateException : Exception
    {
        public InflateException(string message) : base(message)
        {
        }

        public InflateException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
