// Stand-in for MvvmCross (MvvmCross.IoC): marks a property for injection. As in MvvmCross's default options, no
// property injection happens (the project puts it on a get-only property its constructor sets).
using System;

namespace MvvmCross.IoC
{
    [AttributeUsage(AttributeTargets.Property)]
    public class MvxInjectAttribute : Attribute
    {
    }
}
