// Stand-in for MvvmCross (MvvmCross.Binding.Parse, the "Swiss" binding syntax of MvxBind): "Target Source" pairs
// separated by ';', each optionally followed by ", Key=Value" options: Converter=Name (looked up by name; an unknown
// name is traced and the binding made without it, as MvvmCross warns), ConverterParameter=value ('quoted' text, a
// number, or a bare word as text) and Mode=OneWay|TwoWay|OneTime|OneWayToSource. A pair without a source binds the
// data context itself. Separators inside quotes or brackets do not split.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using MvvmCross.Binding.Bindings;
using MvvmCross.Converters;

namespace MvvmCross.Binding.Parse
{
    /// <summary>
    /// Only Converter, ConverterParameter and Mode are read here. Any other option key, such as
    /// FallbackValue or CommandParameter, throws FormatException, although the Swiss parser of
    /// MvvmCross accepts those keys.
    /// </summary>
    public static class MvxBindingDescriptionParser
    {
        public static IReadOnlyList<MvxBindingDescription> Parse(string text, IMvxValueConverterLookup converters)
        {
            var descriptions = new List<MvxBindingDescription>();
            foreach (var clause in Split(text, ';'))
            {
                var parts = Split(clause, ',');
                if (parts.Count == 0)
                {
                    continue;
                }
                var head = parts[0];
                var space = head.IndexOfAny(new[] { ' ', '\t', '\n', '\r' });
                var description = new MvxBindingDescription
                {
                    TargetName = space < 0 ? head : head.Substring(0, space),
                    SourcePath = space < 0 ? string.Empty : head.Substring(space + 1).Trim()
                };
                for (var i = 1; i < parts.Count; i++)
                {
                    var equals = parts[i].IndexOf('=');
                    if (equals < 0)
                    {
                        throw new FormatException($"MvxBind '{text}': expected Key=Value, found '{parts[i]}'");
                    }
                    var key = parts[i].Substring(0, equals).Trim();
                    var value = parts[i].Substring(equals + 1).Trim();
                    switch (key)
                    {
                        case "Converter":
                            description.Converter = converters?.Find(value);
                            if (description.Converter == null)
                            {
                                Trace.WriteLine($"MvxBind '{text}': no value converter '{value}'; bound without it");
                            }
                            break;
                        case "ConverterParameter":
                            description.ConverterParameter = ParseValue(value);
                            break;
                        case "Mode":
                            description.Mode = (MvxBindingMode)Enum.Parse(typeof(MvxBindingMode), value);
                            break;
                        default:
                            throw new FormatException($"MvxBind '{text}': unknown option '{key}'");
                    }
                }
                descriptions.Add(description);
            }
            return descriptions;
        }

        private static object ParseValue(string value)
        {
            if (value.Length >= 2 && (value[0] == '\'' || value[0] == '"') && value[value.Length - 1] == value[0])
            {
                return value.Substring(1, value.Length - 2);
            }
            if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var whole))
            {
                return whole >= int.MinValue && whole <= int.MaxValue ? (object)(int)whole : whole;
            }
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
            {
                return number;
            }
            return bool.TryParse(value, out var flag) ? (object)flag : value;
        }

        // Splits on the separator outside quotes and brackets; trims, and drops empty parts.
        private static List<string> Split(string text, char separator)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            var depth = 0;
            char quote = '\0';
            foreach (var c in text ?? string.Empty)
            {
                if (quote != '\0')
                {
                    quote = c == quote ? '\0' : quote;
                }
                else if (c == '\'' || c == '"')
                {
                    quote = c;
                }
                else if (c == '[' || c == '(')
                {
                    depth++;
                }
                else if (c == ']' || c == ')')
                {
                    depth--;
                }
                else if (c == separator && depth == 0)
                {
                    Add(parts, current);
                    continue;
                }
                current.Append(c);
            }
            Add(parts, current);
            return parts;
        }

        private static void Add(List<string> parts, StringBuilder current)
        {
            var part = current.ToString().Trim();
            if (part.Length > 0)
            {
                parts.Add(part);
            }
            current.Clear();
        }
    }
}
