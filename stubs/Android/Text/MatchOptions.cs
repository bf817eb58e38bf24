// Stand-in for Mono.Android (Android.Text.Util.MatchOptions): the kinds of link a TextView's autoLink finds in
// its text (android:autoLink="phone|web|...").
namespace Android.Text.Util
{
    [System.Flags]
    public enum MatchOptions
    {
        WebUrls = 1,
        EmailAddresses = 2,
        PhoneNumbers = 4,
        MapAddresses = 8,
        All = 15,
    }
}
