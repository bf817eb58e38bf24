// Stand-in for Mono.Android (Java.Interop.ExportFieldAttribute): marks a static method whose result Java reads as a field.
using System;

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportFieldAttribute : Attribute
    {
        public ExportFieldAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
