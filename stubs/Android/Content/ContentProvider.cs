// Stand-in for Mono.Android (Android.Content.ContentProvider, [ContentProvider]): a provider declared in the app's
// merged manifest (its own or a library's, e.g. Firebase's init provider) is created when the app process starts:
// the device attaches it to the application and runs its OnCreate before the application's OnCreate. Only OnCreate
// is called; nothing queries providers.
using System;

namespace Android.Content
{
    public abstract class ContentProvider : Java.Lang.Object
    {
        public Context Context { get; internal set; }

        public abstract bool OnCreate();
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ContentProviderAttribute : Attribute
    {
        public ContentProviderAttribute(string[] authorities)
        {
            Authorities = authorities;
        }

        public string[] Authorities { get; }
    }
}
