// Stand-in for Mono.Android: Java and Android namespaces that the app imports without using a type from them.
// A namespace only exists for a referencing project when it holds a type, hence one internal marker each.
namespace Java.Lang.Ref { internal static class NamespaceMarker { } }
namespace Java.Nio { internal static class NamespaceMarker { } }
namespace Java.Security { internal static class NamespaceMarker { } }
namespace Java.Text { internal static class NamespaceMarker { } }
namespace Java.Util { internal static class NamespaceMarker { } }
namespace Android.App.Admin { internal static class NamespaceMarker { } }
namespace Android.Locations { internal static class NamespaceMarker { } }
namespace Android.Net.Wifi { internal static class NamespaceMarker { } }
namespace Android.Preferences { internal static class NamespaceMarker { } }
namespace Android.Support.Graphics.Drawable { internal static class NamespaceMarker { } }
namespace Android.Support.V4.Text { internal static class NamespaceMarker { } }
namespace Android.Support.V7.Widget.Helper { internal static class NamespaceMarker { } }
namespace Android.Telephony { internal static class NamespaceMarker { } }
namespace Android.Text.Format { internal static class NamespaceMarker { } }
namespace Android.Transitions { internal static class NamespaceMarker { } }
namespace Xamarin.Android.Net { internal static class NamespaceMarker { } }
