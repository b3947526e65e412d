/*
 * Shows one article's external link in a WebView under its title. A horizontal fling steps to the
 * next or previous article in the shared list the article came from: newsHome for the "home" tab,
 * news otherwise. The step uses the index passed in the intent. Back is handed to the hosting
 * HomeGroupActivity so that the group pops this screen. Pause and resume are passed on to the App
 * hooks and to the WebView.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using LorveTec.Core;
using System.IO;
using Android.Content.PM;

namespace com.lorvetec.app
{
    [Activity(Label = "NewsDetailActivity", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class NewsDetailActivity : Activity, GestureDetector.IOnGestureListener
    {
        GestureDetector _gestureDetector;
        WebView webView;
        TextView tv_title;

        private string _link;
        private string _title;
        private string _tab;
        /// <summary>
        /// Stays -1 when the intent carries no index.
        /// </summary>
        private int _index = -1;


        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Window features must be requested before SetContentView.
            RequestWindowFeature(WindowFeatures.NoTitle);

            SetContentView(Resource.Layout.news_detail_main);

            // This activity is also the gesture listener, so fling events arrive in OnFling below.
            _gestureDetector = new GestureDetector(this);

            _link = Intent.GetStringExtra("link");
            _title = Intent.GetStringExtra("title");
            _index = Intent.GetIntExtra("index", -1);
            _tab = Intent.GetStringExtra("tab");

            tv_title = FindViewById<TextView>(Resource.Id.tv_title);
             
            tv_title.Text = _title;
            
            webView = FindViewById<WebView>(Resource.Id.detail_webView);
            // Without a connection the WebView stays unconfigured and empty, and closing the
            // dialog does nothing else.
            if (Utils.IsInternetConnected(this))
            {
                webView.Settings.JavaScriptEnabled = true;
                webView.SetWebViewClient(new LorveTecWebClient(this));
                webView.SetWebChromeClient(new WebChromeClient());
                // Wide viewport together with overview mode lays the page out at its own width and
                // zooms out to fit the screen.
                webView.Settings.UseWideViewPort = true;
                webView.Settings.BuiltInZoomControls = true;
                webView.Settings.LoadWithOverviewMode = true;
                webView.LoadUrl(_link);
            }
            else
            {
                Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(TabGroupActivity.CONTEXT);
                builder.SetMessage(GetString(Resource.String.no_internet));
                builder.SetPositiveButton("Close", (s, e) =>
                {
                  
                });
                builder.Create().Show();
            }
        }

        /// <summary>
        /// Back is forwarded to the parent group, so the group decides which child screen shows
        /// next.
        /// </summary>
        public override void OnBackPressed()
        {
            ((HomeGroupActivity)Parent).OnBackPressed();
        }
         
        /// <summary>
        /// Reuses the WebView set up in OnCreate for the new link.
        /// </summary>
        private void Reload()
        { 
            webView.LoadUrl(_link);
            tv_title.Text = _title;
        }

        protected override async void OnResume()
        {
            base.OnResume();
            await ((App)this.Application).OnApplicationResume();
            webView.OnResume();
        }
        protected override async void OnPause()
        {
            // The WebView pauses before the activity, and in OnResume it resumes after the App
            // hook has run.
            webView.OnPause();
            base.OnPause();
            await ((App)this.Application).OnApplicationPause();
        }

        /// <summary>
        /// Receives only touches that no child view handled. Every such touch goes to the detector
        /// and is reported as consumed.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            _gestureDetector.OnTouchEvent(e);
            return true;
        }

        public bool OnDown(MotionEvent e)
        {
            return false;
        }

        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            System.Console.WriteLine(string.Format("Fling velocity: {0} x {1}", velocityX, velocityY));
            // Negative velocityX means a leftward swipe, which moves to the next item. The move
            // happens only below the last index: at index 19 of 20 nothing changes.
            if (velocityX < -500f)
            {///left swipe
                if (_tab.Equals("home"))
                {
                    if (_index < TabGroupActivity.newsHome.Count - 1)
                    {//--< list count
                        _index = _index + 1;
                        _title = ((News)TabGroupActivity.newsHome[_index]).title;
                        _link = ((News)TabGroupActivity.newsHome[_index]).external_link; //--< url of the news article object
                        Reload();
                    }
                }
                else
                {
                    if (_index < TabGroupActivity.news.Count - 1)
                    {
                        _index = _index + 1;
                        _title = ((News)TabGroupActivity.news[_index]).title;
                        _link = ((News)TabGroupActivity.news[_index]).external_link; //--< url of the news article object
                        Reload();
                    }
                }
            }
            else if (velocityX > 500f && _index > 0)
            {
                if (_tab.Equals("home"))
                {
                    if (_index <= TabGroupActivity.newsHome.Count - 1)
                    {//--< list count
                        _index = _index - 1;
                        _title = ((News)TabGroupActivity.newsHome[_index]).title;
                        _link = ((News)TabGroupActivity.newsHome[_index]).external_link; //--< url of the news article object
                        Reload();
                    }
                }
                else
                {
                    if (_index <= TabGroupActivity.news.Count - 1)
                    {
                        _index = _index - 1;
                        _title = ((News)TabGroupActivity.news[_index]).title;
                        _link = ((News)TabGroupActivity.news[_index]).external_link; //--< url of the news article object
                        Reload();
                    }
                }
            }
            // Every fling is reported as handled, whether or not the article changed.
            return true;
        }

        public void OnLongPress(MotionEvent e)
        {
        }

        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            return true;
        }

        public void OnShowPress(MotionEvent e)
        {
        }

        public bool OnSingleTapUp(MotionEvent e)
        {
            return false;
        }
    }
}
