/*
 * Shows a tweet's mobile web page in a WebView, using the link, title and list index passed in the
 * intent. Horizontal flings step through the shared TabGroupActivity.twitters list by index and
 * reload the page for the neighbouring tweet. Back is forwarded to the hosting
 * TwitterGroupActivity, and the resume and pause callbacks are passed on to the App and the
 * WebView.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using Android.Text;
using Android.Views;
using LorveTec.Core;
using Android.Content.PM;
using Android.Graphics;

namespace com.lorvetec.app
{
	[Activity(Label = "TwitterDetailActivity", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
	public class TwitterDetailActivity : Activity, GestureDetector.IOnGestureListener
	{
		private GestureDetector _gestureDetector;
		private String _link;
		private String _title;
		private WebView webView;
		TextView tv_title;

		/// <summary>
		/// Stays -1 when the intent carries no index.
		/// </summary>
		int _index = -1;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			this.RequestWindowFeature(WindowFeatures.NoTitle);

			SetContentView(Resource.Layout.detail);

			_gestureDetector = new GestureDetector(this);

			_link = Intent.GetStringExtra("link");
			_title = Intent.GetStringExtra("title");
			_index = Intent.GetIntExtra("index", -1);

			tv_title = FindViewById<TextView>(Resource.Id.title);
			tv_title.Text = _title;

			webView = FindViewById<WebView>(Resource.Id.myWebView);

			// When offline, only an alert is shown and no page is loaded.
			if (Utils.IsInternetConnected(this))
			{
				webView.Settings.JavaScriptEnabled = true;
				webView.SetWebViewClient(new LorveTecWebClient(this));
				webView.SetWebChromeClient(new WebChromeClient());
				webView.Settings.UseWideViewPort = true;
				webView.Settings.BuiltInZoomControls = true;
				webView.Settings.LoadWithOverviewMode = true;
				
				webView.LoadUrl(_link);
			}
			else
			{
				AlertDialog.Builder alert = new AlertDialog.Builder(TabGroupActivity.CONTEXT);
				alert.SetMessage(GetString(Resource.String.error_network));
				alert.SetPositiveButton("Close",(sender, e) =>
				{
				}).Create().Show();
			}
		}

		/// <summary>
		/// The group host pops this child from its stack and shows the screen beneath.
		/// </summary>
		public override void OnBackPressed()
		{
			((TwitterGroupActivity)this.Parent).OnBackPressed();
		}

		private void Reload(){
			webView.LoadUrl(_link);
			tv_title.Text = this._title;
		}

		protected override async void OnResume()
		{
			base.OnResume();
			await ((App)this.Application).OnApplicationResume ();
			webView.OnResume();
		}

		protected override async void OnPause()
		{
			// The WebView is paused before the base call, mirroring OnResume, which resumes it
			// after the base call.
			webView.OnPause();
			base.OnPause();
			await ((App)this.Application).OnApplicationPause ();
		}

		#region GestureDetector.IOnGestureListener
		public override bool OnTouchEvent(MotionEvent e)
		{
			// Every touch goes to the gesture detector and is reported as consumed.
			_gestureDetector.OnTouchEvent(e);
			return true; 
		}

		public bool OnDown(MotionEvent e)
		{
			return false;
		}

		public bool OnFling(MotionEvent e1, MotionEvent e2,Single velocityX, Single velocityY)
		{
			Console.WriteLine("Fling velocity: {0} x {1}", velocityX, velocityY);
			// Velocities are in pixels per second: a fast leftward fling opens the next item and a
			// rightward one the previous. The index is kept within the list bounds.
			if (velocityX < -500) {
				if (_index < TabGroupActivity.twitters.Count - 1) {
					_index++;
					LorveTec.Core.Tweet tweet = (LorveTec.Core.Tweet)TabGroupActivity.twitters[_index];
					_link = String.Format("https://mobile.twitter.com/{0}/status/{1}?screen_name={2}", tweet.screen_name, tweet.identifier, tweet.screen_name);
					_title = tweet.name;
					this.Reload ();
				}
			} else if (velocityX > 500 ){
				if (_index > 0) {
					_index--;
					LorveTec.Core.Tweet tweet = (LorveTec.Core.Tweet)TabGroupActivity.twitters[_index];
					_link = String.Format("https://mobile.twitter.com/{0}/status/{1}?screen_name={2}", tweet.screen_name, tweet.identifier, tweet.screen_name);
					_title = tweet.name;
					this.Reload ();
				}
			}
			return true;
		}

		public void OnLongPress(MotionEvent e)
		{
		}

		public bool OnScroll(MotionEvent e1, MotionEvent e2, Single distanceX, Single distanceY)
		{
			// Reports scrolls as consumed.
			return true;
		}

		public void OnShowPress(MotionEvent e)
		{
		}

		public bool OnSingleTapUp(MotionEvent e)
		{
			return false;
		}
		#endregion
	}
}
