/*
 * Loads the link from the intent into a VideoEnabledWebView, whose LorveTecWebClient keeps
 * followed links in the same view. A back press goes to the chrome client first, and the activity
 * finishes only if the client does not take it. Each resume and pause is also reported to the App
 * object.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace com.lorvetec.app
{
    /// <summary>
    /// Shows the page of the "link" extra under the "title" extra. Its VideoEnabledWebChromeClient
    /// moves full-screen video into the video container, and back leaves full screen first.
    /// </summary>
    [Activity(Label = "WebViewActivity", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class WebViewActivity : ABActivity
    {
        private VideoEnabledWebView webView;
        private VideoEnabledWebChromeClient webChromeClient;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.web_view_activity);

            setUpActionBar(Intent.GetStringExtra("title"));

            View nonVideoLayout = FindViewById(Resource.Id.nonVideoLayout);
            ViewGroup videoLayout = FindViewById<ViewGroup>(Resource.Id.videoLayout);
            webView = FindViewById<VideoEnabledWebView>(Resource.Id.webView);

            // The client is given both layouts and the web view so it can swap the page for a
            // full-screen video and back; its third argument is passed as null.
            webChromeClient = new VideoEnabledWebChromeClient(nonVideoLayout, videoLayout, null, webView);
            webView.SetWebChromeClient(webChromeClient);
            // Without a client, a WebView hands a followed link to another app instead of loading
            // it here.
            webView.SetWebViewClient(new LorveTecWebClient(this));
            webView.LoadUrl(Intent.GetStringExtra("link"));
        }

        public override void OnBackPressed()
        {
            // The client returns true when it takes the press, and then the activity stays open;
            // otherwise the base call finishes it.
            if (!webChromeClient.OnBackPressed())
            {
                base.OnBackPressed();
            }
        }

        protected override async void OnResume()
        {
            base.OnResume();
            // Because this method is async void, Android gets control back before
            // OnApplicationResume completes, so the lifecycle does not wait for it.
            await ((App)Application).OnApplicationResume();
        }

        protected override async void OnPause()
        {
            base.OnPause();
            // As in OnResume, the pause is not held back until the App's work completes.
            await ((App)Application).OnApplicationPause();
        }
    }
}
