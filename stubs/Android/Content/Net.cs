// Stand-in for Mono.Android (Android.Net.Uri): a parsed URI string.
namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text ?? string.Empty;
            var schemeEnd = _text.IndexOf(':');
            Scheme = schemeEnd > 0 ? _text.Substring(0, schemeEnd) : null;
            if (System.Uri.TryCreate(_text, System.UriKind.Absolute, out var parsed) && parsed.IsAbsoluteUri)
            {
                Host = string.IsNullOrEmpty(parsed.Host) ? null : parsed.Host;
                Path = parsed.IsFile ? parsed.LocalPath : parsed.AbsolutePath;
                // Query is empty, not null as in Android, when there is none.
                Query = parsed.Query.TrimStart('?');
            }
            else
            {
                Path = schemeEnd > 0 ? _text.Substring(schemeEnd + 1) : _text;
            }
        }

        public string Scheme { get; }

        public string Host { get; }

        public string Path { get; }

        public string Query { get; }

        /// <summary>
        /// Drops any port or user info, which Android's authority keeps.
        /// </summary>
        public string Authority => Host;

        public string LastPathSegment
        {
            get
            {
                var segments = (Path ?? string.Empty).Split('/', System.StringSplitOptions.RemoveEmptyEntries);
                return segments.Length == 0 ? null : segments[segments.Length - 1];
            }
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

        public override string ToString() => _text;

        public override bool Equals(object obj) => obj is Uri other && other._text == _text;

        public override int GetHashCode() => _text.GetHashCode();
    }
}
