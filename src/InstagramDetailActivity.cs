/*
 * Shows one post from the shared TabGroupActivity.instagrams list in a WebView while hosted inside
 * InstagramGroupActivity, and lets the user fling sideways to the next or previous post. OnCreate
 * reads the link, title and index from the launching intent. When online it builds a
 * JavaScript-enabled WebView in code and adds it to the parent layout; when offline it shows a
 * close-only alert. A fling updates _index, _link and _title from the shared list and then calls
 * Reload, so those three fields describe the page being shown.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Android.Views.Animations;
using Android.Graphics;
using LorveTec.Core;

namespace com.lorvetec.app
{
    [Activity(Label = "InstagramDetailActivity", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class InstagramDetailActivity : Activity, GestureDetector.IOnGestureListener {

        WebView webView;
        TextView tv_title;

        // Declare our Instance of GestureDetector  
        GestureDetector _gestureDetector;
        private string _link;
        private string _title;

        /// <summary>
        /// -1 means no position was passed. From -1 a left fling still moves to item 0 if the list
        /// is not empty (for example, with Count 3, -1 &lt; 2 so _index becomes 0). A right fling
        /// from -1 does nothing.
        /// </summary>
        int _index = -1;

        protected override void OnCreate(Bundle bundle)
        {
            // Set Content View
            base.OnCreate(bundle);
            RequestWindowFeature(WindowFeatures.ActionBar);
            SetContentView(Resource.Layout.activity_report);

            // Init GestureDetector  
            _gestureDetector = new GestureDetector(this);
            // Init Screen Metrics  
            var displayMetrics = ApplicationContext.Resources.DisplayMetrics;

            _link = Intent.GetStringExtra("link");
            _title = Intent.GetStringExtra("title");
            _index = Intent.GetIntExtra("index", -1);


            tv_title = FindViewById<TextView>(Resource.Id.tv_title_web_view);
            tv_title.Text = _title;

            LinearLayout layout = (LinearLayout)FindViewById(Resource.Id.linear_parent_web_left_right);

            // The layout's own WebView is hidden. When online, the field is then pointed at a
            // WebView created in code and added to linear_parent_web_left_right.
            webView = FindViewById<WebView>(Resource.Id.redditWebView);
            webView.Visibility = ViewStates.Gone;

            // Create the WebView object.
            if (Utils.IsInternetConnected(this))
            {
                
                // The view is created with TabGroupActivity.CONTEXT rather than with this
                // activity.
                webView = new WebView(TabGroupActivity.CONTEXT);
                webView.LayoutParameters = (new
                FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent));
                webView.Settings.JavaScriptEnabled = true;
                webView.SetWebViewClient(new LorveTecWebClient(this));

                webView.SetWebChromeClient(new WebChromeClient
                {


                });

                webView.Settings.UseWideViewPort = true;
                webView.Settings.BuiltInZoomControls = true;
                webView.Settings.LoadWithOverviewMode = true;

                webView.LoadUrl(_link);
                layout.AddView(webView);
            }
            else
            {
                var builder = new AlertDialog.Builder(TabGroupActivity.CONTEXT);
                builder.SetMessage(GetString(Resource.String.network_not_connected));
                // The handler body is empty; a positive button dismisses the dialog on its own.
                builder.SetPositiveButton("Close", (sender, e) => { return; }).Create().Show();

            }
        }

        public override void OnBackPressed()
        {
            // Parent must be an InstagramGroupActivity, or this cast throws; back handling is left
            // to that group.
            var parentActivity = (InstagramGroupActivity)Parent;
            parentActivity.OnBackPressed();
        }

        /// <summary>
        /// Loads the page into the existing WebView instead of starting a new activity, so swiping
        /// stays on one screen.
        /// </summary>
        private void Reload(){
            webView.LoadUrl(_link);
            tv_title.Text = _title;
        }

        /// <summary>
        /// The method is async void, so Android does not wait for OnApplicationResume; the WebView
        /// is resumed only after that await completes.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();
            await ((App)Application).OnApplicationResume();
            webView.OnResume();
        }

        protected override async void OnPause()
        {
            webView.OnPause();
            base.OnPause();
            await ((App)Application).OnApplicationPause();
        }

        /// <summary>
        /// Every touch goes to the gesture detector and is reported as consumed, whatever the
        /// detector decides.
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
            Console.WriteLine("Fling velocity: {0} x {1}", velocityX, velocityY);
            // Left flings faster than 500 move forward and right flings faster than 500 move back;
            // anything in between is ignored. Example: at index 2 of 5, velocityX -800 moves to
            // index 3. At the last or first item the fling does nothing.
            if (velocityX < -500)
            {
                if(_index < TabGroupActivity.instagrams.Count - 1)
                {
                    _index += 1;
                    var instagram = (Instagram)TabGroupActivity.instagrams[_index];                   
                    _link = instagram.link;
                    _title = instagram.name;
                    Reload();
                }
            }
            else if (velocityX > 500)
            {
                if (_index > 0)
                {
                    _index -= 1;
                    var instagram = (Instagram)TabGroupActivity.instagrams[_index];
                    _link = instagram.link;
                    _title = instagram.name;
                    Reload();
                }
            }
            return true;
        }

        public void OnLongPress(MotionEvent e)
        {
        }

        /// <summary>
        /// Scrolls are reported as handled but cause no action.
        /// </summary>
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
