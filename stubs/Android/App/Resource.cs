// Stand-in for Mono.Android (Android.Resource): the framework resource ids the app names. The framework layouts are
// embedded in this assembly as layout/<field name>.xml and inflate like the app's own.
namespace Android
{
    public sealed class Resource
    {
        public sealed class Layout
        {
            public const int SimpleSpinnerItem = 0x01090008;
            public const int SimpleSpinnerDropDownItem = 0x01090009;
        }

        public sealed class Id
        {
            public const int Content = 0x01020002;
            public const int Text1 = 0x01020014;
        }
    }
}
