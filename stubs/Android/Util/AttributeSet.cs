// Stand-in for Mono.Android (Android.Util.IAttributeSet): the attributes of one element of an inflated layout.
// The stand-in set also resolves resource references (@string/x, @id/x, @layout/x) through the app's Resource class.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Internal;

namespace Android.Util
{
    public interface IAttributeSet : Android.Runtime.IJavaObject
    {
        int AttributeCount { get; }

        string PositionDescription { get; }

        string GetAttributeName(int index);

        string GetAttributeNamespace(int index);

        string GetAttributeValue(int index);

        string GetAttributeValue(string namespaceURI, string name);

        bool GetAttributeBooleanValue(string namespaceURI, string attribute, bool defaultValue);

        int GetAttributeIntValue(string namespaceURI, string attribute, int defaultValue);

        int GetAttributeResourceValue(string namespaceURI, string attribute, int defaultValue);
    }
}

namespace Android.Internal
{
    internal sealed class XmlAttributeSet : Java.Lang.Object, Android.Util.IAttributeSet
    {
        public const string AndroidNamespace = "http://schemas.android.com/apk/res/android";

        private static readonly Dictionary<string, int> GeneratedIds = new Dictionary<string, int>();
        private readonly List<XAttribute> _attributes;

        public XmlAttributeSet(XElement element, ResourceTable table, string layoutName)
        {
            Element = element;
            Table = table;
            _attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList();
            PositionDescription = $"layout/{layoutName}.xml line {((System.Xml.IXmlLineInfo)element).LineNumber}: <{element.Name.LocalName}>";
        }

        public XElement Element { get; }

        public ResourceTable Table { get; }

        public int AttributeCount => _attributes.Count;

        public string PositionDescription { get; }

        public string GetAttributeName(int index) => _attributes[index].Name.LocalName;

        public string GetAttributeNamespace(int index) => _attributes[index].Name.NamespaceName;

        public string GetAttributeValue(int index) => _attributes[index].Value;

        public string GetAttributeValue(string namespaceURI, string name)
        {
            var attribute = Element.Attribute(XName.Get(name, namespaceURI ?? string.Empty));
            return attribute?.Value;
        }

        public bool GetAttributeBooleanValue(string namespaceURI, string attribute, bool defaultValue)
        {
            return bool.TryParse(GetAttributeValue(namespaceURI, attribute), out var value) ? value : defaultValue;
        }

        public int GetAttributeIntValue(string namespaceURI, string attribute, int defaultValue)
        {
            return int.TryParse(GetAttributeValue(namespaceURI, attribute), out var value) ? value : defaultValue;
        }

        public int GetAttributeResourceValue(string namespaceURI, string attribute, int defaultValue)
        {
            return ResolveReference(GetAttributeValue(namespaceURI, attribute)) ?? defaultValue;
        }

        public string Android(string name) => GetAttributeValue(AndroidNamespace, name);

        // "@+id/x", "@id/x", "@layout/x", "@android:id/text1" -> the resource id.
        public int? ResolveReference(string value)
        {
            if (value == null || !value.StartsWith("@", StringComparison.Ordinal) || !value.Contains('/'))
            {
                return null;
            }

            var reference = value.Substring(1).TrimStart('+');
            var table = Table;
            if (reference.StartsWith("android:", StringComparison.Ordinal))
            {
                reference = reference.Substring("android:".Length);
                table = ResourceTable.Framework;
            }

            var slash = reference.IndexOf('/');
            var kind = KindOf(reference.Substring(0, slash));
            var name = reference.Substring(slash + 1);
            if (table == ResourceTable.Framework)
            {
                name = string.Concat(name.Split('_').Select(p => p.Length == 0 ? p : char.ToUpperInvariant(p[0]) + p.Substring(1)));
            }

            var id = table?.IdOf(kind, name);
            if (id != null || kind != "Id")
            {
                return id;
            }

            lock (GeneratedIds)
            {
                // An id the Resource class does not declare: a stable id of its own, so the view still has one.
                if (!GeneratedIds.TryGetValue(name, out var generated))
                {
                    generated = 0x7e000000 + GeneratedIds.Count + 1;
                    GeneratedIds[name] = generated;
                }

                return generated;
            }
        }

        // "@string/x" -> the text from values/strings.xml; anything else as written.
        public string ResolveText(string value)
        {
            if (value != null && value.StartsWith("@string/", StringComparison.Ordinal))
            {
                return Table?.GetStringValue(value.Substring("@string/".Length)) ?? value;
            }

            if (value != null && value.StartsWith("@android:string/", StringComparison.Ordinal))
            {
                // A framework string gives its resource name here rather than its text, unlike a
                // device, which returns the framework's localized string.
                return value.Substring("@android:string/".Length);
            }

            return value?.Replace("\\n", "\n").Replace("\\'", "'");
        }

        private static string KindOf(string folder)
        {
            switch (folder)
            {
                case "anim":
                    return "Animation";
                case "attr":
                    return "Attribute";
                case "dimen":
                    return "Dimension";
                default:
                    return char.ToUpperInvariant(folder[0]) + folder.Substring(1);
            }
        }
    }
}
