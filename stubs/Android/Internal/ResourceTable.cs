// Stand-in for the Android resource system: reads an app's generated `Resource` class (nested static classes Layout,
// Id, String, ... of `public const int`) by reflection and opens the resource files the app embeds with the logical
// name `<folder>/<name>.<ext>` (layout/x.xml, values/strings.xml, raw/x.gif, anim/x.xml). The framework's own
// resources (Android.Resource) are embedded in this assembly the same way.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Internal
{
    internal sealed class ResourceTable
    {
        private static readonly ConcurrentDictionary<Assembly, ResourceTable> Tables = new ConcurrentDictionary<Assembly, ResourceTable>();

        private readonly Dictionary<string, Dictionary<int, string>> _names = new Dictionary<string, Dictionary<int, string>>();
        private readonly Dictionary<string, Dictionary<string, int>> _ids = new Dictionary<string, Dictionary<string, int>>(StringComparer.Ordinal);
        private Dictionary<string, string> _strings;

        private ResourceTable(Assembly assembly, Type resourceType)
        {
            Assembly = assembly;
            HasResourceClass = resourceType != null;
            if (resourceType == null)
            {
                return;
            }

            foreach (var kind in resourceType.GetNestedTypes(BindingFlags.Public))
            {
                var names = new Dictionary<int, string>();
                var ids = new Dictionary<string, int>(StringComparer.Ordinal);
                foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (field.FieldType != typeof(int))
                    {
                        continue;
                    }

                    var value = (int)field.GetValue(null);
                    names.TryAdd(value, field.Name);
                    ids[field.Name] = value;
                }

                _names[kind.Name] = names;
                _ids[kind.Name] = ids;
            }
        }

        public Assembly Assembly { get; }

        public bool HasResourceClass { get; }

        public static ResourceTable Framework => For(typeof(ResourceTable).Assembly);

        public static ResourceTable For(Assembly assembly)
        {
            if (assembly == null)
            {
                return null;
            }

            return Tables.GetOrAdd(assembly, a => new ResourceTable(a, FindResourceType(a)));
        }

        // The table that knows `id` of the given kind: the framework for Android.Resource ids, then the app,
        // then the assembly of the asking component, then any loaded assembly with a Resource class.
        public static ResourceTable Resolve(string kind, int id, object asking)
        {
            foreach (var table in Candidates(asking))
            {
                if (table.NameOf(kind, id) != null)
                {
                    return table;
                }
            }

            return null;
        }

        public static IEnumerable<ResourceTable> Candidates(object asking)
        {
            yield return Framework;
            var seen = new HashSet<Assembly> { Framework.Assembly };
            foreach (var assembly in new[] { Android.App.Device.AppAssembly, asking?.GetType().Assembly })
            {
                if (assembly != null && seen.Add(assembly))
                {
                    yield return For(assembly);
                }
            }

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (seen.Add(assembly) && !assembly.IsDynamic && For(assembly).HasResourceClass)
                {
                    yield return For(assembly);
                }
            }
        }

        public string NameOf(string kind, int id)
        {
            return _names.TryGetValue(kind, out var names) && names.TryGetValue(id, out var name) ? name : null;
        }

        public int? IdOf(string kind, string name)
        {
            return _ids.TryGetValue(kind, out var ids) && ids.TryGetValue(name, out var id) ? id : (int?)null;
        }

        public Stream Open(string logicalName)
        {
            return Assembly.GetManifestResourceStream(logicalName);
        }

        // Opens `<folder>/<name>.*` whatever the file extension is.
        public Stream OpenAnyExtension(string folder, string name)
        {
            var prefix = folder + "/" + name + ".";
            var found = Assembly.GetManifestResourceNames().FirstOrDefault(n => n.StartsWith(prefix, StringComparison.Ordinal));
            return found == null ? null : Assembly.GetManifestResourceStream(found);
        }

        public XDocument LoadLayout(string name)
        {
            using var stream = Open("layout/" + name + ".xml");
            return stream == null ? null : XDocument.Load(stream);
        }

        public string GetStringValue(string name)
        {
            if (_strings == null)
            {
                var strings = new Dictionary<string, string>(StringComparer.Ordinal);
                // Only the unqualified values/strings.xml is read, so there is no choice by locale
                // or other qualifier as Android makes between folders such as values-fr.
                using (var stream = Open("values/strings.xml"))
                {
                    if (stream != null)
                    {
                        foreach (var element in XDocument.Load(stream).Root.Elements("string"))
                        {
                            strings[(string)element.Attribute("name")] = UnescapeString(element.Value);
                        }
                    }
                }

                _strings = strings;
            }

            return _strings.TryGetValue(name, out var value) ? value : null;
        }

        private static string UnescapeString(string value)
        {
            value = value.Trim();
            if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
            {
                value = value.Substring(1, value.Length - 2);
            }

            return value.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n").Replace("\\t", "\t");
        }

        private static Type FindResourceType(Assembly assembly)
        {
            if (assembly == typeof(ResourceTable).Assembly)
            {
                return typeof(Android.Resource);
            }

            try
            {
                return assembly.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested && t.IsClass
                    && (t.GetNestedType("Layout") != null || t.GetNestedType("Id") != null));
            }
            catch (ReflectionTypeLoadException)
            {
                return null;
            }
        }
    }
}
