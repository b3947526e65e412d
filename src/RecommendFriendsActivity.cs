/*
 * Offers four ways to recommend the app, each sharing the share_content string together with
 * Constants.Share_App_Link. Facebook uses the SDK share dialog with a link card. Twitter, WhatsApp
 * and SMS send text intents, and each of these shows a toast when an exception occurs.
 */
using System;

using Android.App;
using Android.Gms.Analytics;
using Android.OS;
using Android.Content;
using Android.Content.PM;
using Java.IO;
using Android.Graphics;
using Android.Widget;
using Android.Util;
using Android.Text.Style;
using Android.Text;
using System.Text;
using Xamarin.Facebook;
using Xamarin.Facebook.Share.Widget;
using Android.Net;
using Android.Views;
using Xamarin.Facebook.Share.Model;
using Android.Content.Res;

namespace com.lorvetec.app
{
	[Activity (Label = "RecommendFriendsActivity")]			
	public class RecommendFriendsActivity : Activity
	{
		private Button btnShareFacebook;
		private Button btnShareTwitter;
		private Button btnShareWhatApp;
		private Button btnShareSms;
		private string shareContent;
		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			RequestWindowFeature(WindowFeatures.NoTitle);
			SetContentView (Resource.Layout.recommend_fiends_activity);
			btnShareFacebook = FindViewById<Button> (Resource.Id.btnShareFacebook);
			btnShareFacebook.Click += delegate {
				ShareFacebook();
			};
			btnShareTwitter = FindViewById<Button> (Resource.Id.btnShareTwitter);
			btnShareTwitter.Click += delegate {
				ShareTwitter();
			};
			btnShareWhatApp = FindViewById<Button> (Resource.Id.btnShareWhatApp);
			btnShareWhatApp.Click += delegate {
				ShareWhatApp();
			};
			btnShareSms = FindViewById<Button> (Resource.Id.btnShareSms);
			btnShareSms.Click += delegate {
				ShareSms();
			};
			// Read after the click handlers are attached; the handlers only use it when tapped, by
			// which time it is set.
			shareContent = Resources.GetString (Resource.String.share_content);
		}

		void ShareFacebook()
		{
			ShareDialog shareDialog = new ShareDialog (this);
			ShareLinkContent.Builder builder = new ShareLinkContent.Builder ();
			builder.SetContentTitle(Resources.GetString(Resource.String.app_name));
			// The link card carries the app name as its title and share_content as its
			// description.
			builder.SetContentUrl (Android.Net.Uri.Parse (Constants.Share_App_Link));
			builder.SetContentDescription (shareContent);
			ShareLinkContent content = builder.Build ();
			shareDialog.Show (content);
		}

		void ShareTwitter()
		{
			try {
				var tweetIntent = new Intent(Android.Content.Intent.ActionSend);
				tweetIntent.PutExtra(Intent.ExtraText, shareContent + "\n" + Constants.Share_App_Link);
				tweetIntent.SetType("text/plain");
				// Lists every app that accepts a plain-text send and targets the first whose
				// activity class name contains "twitter"; if none matches, the user picks from a
				// chooser.
				var resolveInfoList = PackageManager.QueryIntentActivities(tweetIntent, PackageInfoFlags.MatchDefaultOnly);
				bool twitterFound = false;
				foreach (var resolveInfo in resolveInfoList)
				{
					if (resolveInfo.ActivityInfo.Name.Contains("twitter"))
					{
						tweetIntent.SetClassName(resolveInfo.ActivityInfo.PackageName, resolveInfo.ActivityInfo.Name);
						twitterFound = true;
						break;
					}
				}
				if (twitterFound)
					StartActivity(tweetIntent);
				else
					StartActivity(Intent.CreateChooser(tweetIntent, "Choose one"));
			} catch (Exception e) {
				// Any exception while querying or starting the intent ends here.
				Toast.MakeText (this, "You don't seem to have twitter installed on this device", ToastLength.Short).Show ();
			}
		}

		void ShareWhatApp()
		{
			PackageManager pm = PackageManager;
			try {
				Intent waIntent = new Intent(Android.Content.Intent.ActionSend);
				waIntent.SetType("text/plain");

				// Only the call matters here; the returned info is never used.
				PackageInfo info = pm.GetPackageInfo("com.whatsapp", PackageInfoFlags.MetaData);
				//Check if package exists or not. If not then code 
				//in catch block will be called
				waIntent.SetPackage("com.whatsapp");

				waIntent.PutExtra(Intent.ExtraText, shareContent + "\n" + Constants.Share_App_Link);
				StartActivity(Intent.CreateChooser(waIntent, "Share with"));
			} catch (Exception e) {
				Toast.MakeText (this, "WhatsApp was not installed", ToastLength.Short).Show ();
			}
		}

		void ShareSms() {
			PackageManager pm = PackageManager;
			try {
				Intent waIntent = new Intent(Intent.ActionView);
				// The view intent carries the text in the sms_body extra for the messaging app to
				// prefill.
				waIntent.SetData (Android.Net.Uri.Parse ("sms:"));
				waIntent.SetType ("vnd.android-dir/mms-sms");

				waIntent.PutExtra("sms_body", shareContent + "\n" + Constants.Share_App_Link);
				StartActivity(Intent.CreateChooser(waIntent, "Share with"));
			} catch (Exception e) {
				Toast.MakeText (this, "SMS can not launch", ToastLength.Short).Show ();
			}
		}


	}
}
