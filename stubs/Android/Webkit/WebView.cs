// Stand-in for Mono.Android (Android.Webkit): a WebView keeps the URLs it loaded (Url, history, headers) and tells
// its WebViewClient that each page started and finished; no page is fetched. ClickLink(url) is a test hook for a
// link tapped inside the page: the client's ShouldOverrideUrlLoading decides, as on Android.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Android.Webkit
{
    public class WebView : Android.Views.ViewGroup
    {
        private readonly List<string> _history = new List<string>();
        private WebViewClient _client;
        private int _index = -1;

        public WebView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public string Url => _index >= 0 ? _history[_index] : null;

        public IDictionary<string, string> LastRequestHeaders { get; private set; }

        public IReadOnlyList<string> History => _history;

        public void SetWebViewClient(WebViewClient client) => _client = client;

        public void LoadUrl(string url) => LoadUrl(url, null);

        public void LoadUrl(string url, IDictionary<string, string> additionalHttpHeaders)
        {
            if (_index < _history.Count - 1)
            {
                _history.RemoveRange(_index + 1, _history.Count - _index - 1);
            }

            _history.Add(url);
            _index = _history.Count - 1;
            LastRequestHeaders = additionalHttpHeaders == null ? null : new Dictionary<string, string>(additionalHttpHeaders);
            // Page events fire here synchronously, before LoadUrl returns, while on Android
            // OnPageStarted and OnPageFinished arrive later, once the page loads.
            Loaded(url);
        }

        public bool CanGoBack() => _index > 0;

        public bool CanGoForward() => _index < _history.Count - 1;

        public void GoBack()
        {
            if (CanGoBack())
            {
                _index--;
                Loaded(Url);
            }
        }

        public void GoForward()
        {
            if (CanGoForward())
            {
                _index++;
                Loaded(Url);
            }
        }

        // Test hook: the user taps a link to `url` inside the page.
        public void ClickLink(string url)
        {
            // With no client set, this stub loads the link in the view itself, whereas Android's
            // WebView with no WebViewClient hands the URL to another app through an intent.
            if (_client == null || !_client.ShouldOverrideUrlLoading(this, new WebResourceRequest(url)))
            {
                LoadUrl(url);
            }
        }

        private void Loaded(string url)
        {
            _client?.OnPageStarted(this, url, null);
            _client?.OnPageFinished(this, url);
        }

        private sealed class WebResourceRequest : Java.Lang.Object, IWebResourceRequest
        {
            public WebResourceRequest(string url)
            {
                Url = Android.Net.Uri.Parse(url);
            }

            public Android.Net.Uri Url { get; }

            public string Method => "GET";

            /// <summary>
            /// Always empty in this stub, while Android fills in the headers of the request.
            /// </summary>
            public IDictionary<string, string> RequestHeaders { get; } = new Dictionary<string, string>();
        }
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }

        public bool DomStorageEnabled { get; set; }
    }

    public interface IWebResourceRequest : IJavaObject
    {
        Android.Net.Uri Url { get; }

        string Method { get; }

        IDictionary<string, string> RequestHeaders { get; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public WebViewClient()
        {
        }

        protected WebViewClient(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;

        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }
    }
}
