/*
 * Portrait feedback screen with two buttons. One opens the app's store listing through a market
 * URI. The other opens an email composer with the app name, version name and build code already
 * filled in. Application resume and pause are passed on to the App instance.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using com.lorvetec.app;
using Android.Views;
using Android.Widget;
using Android.Net;
using Android.Content.PM;

namespace com.lorvetec.app
{
	[Activity (Label = "FeedbackActivity", Theme = "@style/Theme.Ixberia", ConfigurationChanges=Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait)]
	public class FeedbackActivity : ABActivity
	{
		private Button btnFeedbackReview;
		private Button btnFeedbackEmail;
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.Feedback);
			
			setUpActionBar(Resources.GetString(Resource.String.feedback));

			btnFeedbackReview = FindViewById<Button> (Resource.Id.btn_feedback_review);
            btnFeedbackEmail = FindViewById<Button> (Resource.Id.btn_feedback_email);
            btnFeedbackReview.Click += (sender, e) => {
                // Uses the package name of the running app, so each build opens its own listing.
                Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse($"market://details?id={ApplicationContext.PackageName}"));
                StartActivity(intent);
            };

            btnFeedbackEmail.Click += (sender, e) => {
                // Both values come from the installed package, so the email reports the build the
                // user is actually running.
                String version = PackageManager.GetPackageInfo(PackageName, 0).VersionName;
                int number = PackageManager.GetPackageInfo(PackageName, 0).VersionCode;
     
				// ActionSendto with a mailto: data URI means mail apps are the ones that handle
				// it. The recipient is also passed in ExtraEmail.
				Intent intent = new Intent(Intent.ActionSendto);
				intent.SetType("text/plain");
				intent.SetData(Android.Net.Uri.Parse("mailto:appsupport@company.example"));
				intent.PutExtra(Intent.ExtraEmail,new String[]{"appsupport@company.example"});
				intent.PutExtra(Intent.ExtraSubject,$"Feedback-{GetString(Resource.String.app_name)}");				
				intent.PutExtra(Intent.ExtraText,$"{GetString(Resource.String.app_name)} \nVersion: {version} \nBuild: {number}");
				intent.AddFlags(ActivityFlags.NewTask);
				intent.AddFlags(ActivityFlags.FromBackground);
				StartActivity(intent);
            };
		}

		/// <summary>
		/// The base call runs first. Because the method is async void, the App's resume task
		/// finishes after Android has already returned from OnResume.
		/// </summary>
		protected override async void OnResume ()
		{
			base.OnResume ();

			await ((App) this.Application).OnApplicationResume ();
		}

		protected override async void OnPause ()
		{
			base.OnPause ();

			await ((App) this.Application).OnApplicationPause ();
		}
	}
}
