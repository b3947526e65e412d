// Stand-in for Mono.Android's web views (Android.Webkit): a WebView records the page it loads and
// prints it as one "WEB: url" line; nothing is fetched or rendered. Its page can ask its chrome
// client for full-screen video (the phone's `video start`).
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using PhoneRuntime;

namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }

        public bool UseWideViewPort { get; set; }

        public bool BuiltInZoomControls { get; set; }

        public bool LoadWithOverviewMode { get; set; }
    }

    // Marks a method of an object given to AddJavascriptInterface as callable from page script.
    [System.AttributeUsage(System.AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : System.Attribute
    {
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            return false;
        }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual View VideoLoadingProgressView
        {
            get { return null; }
        }

        public virtual void OnShowCustomView(View view, ICustomViewCallback callback)
        {
        }

        public virtual void OnHideCustomView()
        {
        }

        public interface ICustomViewCallback
        {
            void OnCustomViewHidden();
        }
    }

    public class WebView : ViewGroup
    {
        public WebView(Context context) : base(context)
        {
        }

        public WebView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public WebView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public string Url { get; private set; }

        public virtual void SetWebViewClient(WebViewClient client)
        {
        }

        WebChromeClient chromeClient;

        public virtual void SetWebChromeClient(WebChromeClient client)
        {
            chromeClient = client;
        }

        // The page asks for full-screen video (the phone's `video start`): as a WebView does, the
        // chrome client gets a frame whose focused child is the video view.
        internal void ShowVideo()
        {
            var frame = new FrameLayout(Context);
            var video = new VideoView(Context);
            frame.AddView(video);
            frame.FocusedChild = video;
            chromeClient?.OnShowCustomView(frame, new CustomViewCallback());
        }

        class CustomViewCallback : Java.Lang.Object, WebChromeClient.ICustomViewCallback
        {
            public void OnCustomViewHidden()
            {
            }
        }

        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName)
        {
        }

        public virtual void LoadUrl(string url)
        {
            Url = url;
            Phone.Print("WEB: " + url);
        }

        public virtual void LoadUrl(string url, IDictionary<string, string> additionalHttpHeaders)
        {
            LoadUrl(url);
        }

        public virtual void LoadData(string data, string mimeType, string encoding)
        {
            LoadUrl("data:" + mimeType);
        }

        public virtual void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            LoadUrl(baseUrl ?? "data:" + mimeType);
        }

        public void OnResume()
        {
        }

        public void OnPause()
        {
        }
    }
}
