using Android.App;
using Android.Webkit;

namespace com.lorvetec.app
{
    /// <summary>
    /// Keeps followed links inside the WebView instead of handing them to a browser.
    /// </summary>
    public class LorveTecWebClient : WebViewClient
    {
        public LorveTecWebClient(Activity activity)
        {
        }

        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            view.LoadUrl(url);
            return true;
        }
    }
}
