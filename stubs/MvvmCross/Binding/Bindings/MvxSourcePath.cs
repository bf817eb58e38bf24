// Stand-in for MvvmCross (MvvmCross.Binding source paths): a binding's source path as steps: property names separated
// by dots, and indexers with a quoted or numeric key ("Errors['Username'].Message", "Items[0]"). "" or "." is the data
// context itself. A step reads a public property, or the object's one-parameter indexer with the key converted to
// its parameter type; a step that can't be read (null owner, no such member, missing list index) fails the path.
// Each step names the property change that a notifying owner raises for it ("Item[]" for an indexer).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using MvvmCross.Binding.Extensions;

namespace MvvmCross.Binding.Bindings
{
    internal sealed class MvxSourcePath
    {
        private readonly List<Step> _steps = new List<Step>();

        public MvxSourcePath(string path)
        {
            var text = path?.Trim() ?? string.Empty;
            var i = 0;
            while (i < text.Length)
            {
                if (text[i] == '.')
                {
                    i++;
                }
                else if (text[i] == '[')
                {
                    var end = text.IndexOf(']', i);
                    if (end < 0)
                    {
                        throw new FormatException($"Unclosed indexer in binding path '{path}'");
                    }
                    _steps.Add(new Step(null, text.Substring(i + 1, end - i - 1).Trim().Trim('\'', '"')));
                    i = end + 1;
                }
                else
                {
                    var start = i;
                    while (i < text.Length && text[i] != '.' && text[i] != '[')
                    {
                        i++;
                    }
                    _steps.Add(new Step(text.Substring(start, i - start).Trim(), null));
                }
            }
        }

        public IReadOnlyList<Step> Steps => _steps;

        public bool IsEmpty => _steps.Count == 0;

        // Reads the whole path from the data context; false when a step can't be read.
        public bool TryRead(object source, out object value)
        {
            value = source;
            foreach (var step in _steps)
            {
                if (!step.TryRead(value, out value))
                {
                    return false;
                }
            }
            return true;
        }

        public sealed class Step
        {
            public Step(string property, string key)
            {
                Property = property;
                Key = key;
            }

            public string Property { get; }

            public string Key { get; }

            // The property name in a PropertyChanged event that concerns this step.
            public string ChangeName => Property ?? "Item[]";

            public bool TryRead(object owner, out object value)
            {
                value = null;
                var member = MemberOn(owner);
                if (member == null || !member.CanRead)
                {
                    return false;
                }
                try
                {
                    value = member.GetValue(owner, IndexOf(member));
                    return true;
                }
                catch (TargetInvocationException e) when (Property == null
                    && (e.InnerException is ArgumentException || e.InnerException is KeyNotFoundException))
                {
                    return false;
                }
            }

            // Writes the value at this step of the owner; false when the step can't be written.
            public bool TryWrite(object owner, object value)
            {
                var member = MemberOn(owner);
                if (member == null || !member.CanWrite)
                {
                    return false;
                }
                member.SetValue(owner, member.PropertyType.MakeSafeValue(value), IndexOf(member));
                return true;
            }

            public Type TypeOn(object owner) => MemberOn(owner)?.PropertyType;

            // The property, or the indexer, that this step reads on the owner; null when it has none.
            private PropertyInfo MemberOn(object owner)
            {
                if (owner == null)
                {
                    return null;
                }
                return Property != null ? MvxPropertyLookup.Find(owner.GetType(), Property) : Indexer(owner.GetType());
            }

            // The index arguments for the member: none for a property, the converted key for an indexer.
            private object[] IndexOf(PropertyInfo member) => Property != null ? null : new[] { KeyFor(member) };

            private object KeyFor(PropertyInfo indexer)
            {
                var keyType = indexer.GetIndexParameters()[0].ParameterType;
                return keyType == typeof(object) ? Key : Convert.ChangeType(Key, keyType, CultureInfo.InvariantCulture);
            }

            private static PropertyInfo Indexer(Type type)
            {
                var indexers = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.GetIndexParameters().Length == 1)
                    .ToList();
                return indexers.FirstOrDefault(p => p.DeclaringType == type) ?? indexers.FirstOrDefault();
            }
        }
    }
}
