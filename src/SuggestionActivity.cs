/*
 * Suggestion form with four optional fields: website, Twitter, Facebook and YouTube. Submitting
 * with all four empty shows an alert. Otherwise the values are posted through
 * Services.PostSuggestion with the feed settings from Constants and the app's user agent, and a
 * success alert follows. Closing either alert clears all four fields, and resume and pause are
 * passed on to the App instance.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using LorveTec.Core;
using com.lorvetec.app;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Content.PM;

namespace com.lorvetec.app
{
	[Activity (Label = "SuggestionActivity", Theme = "@style/Theme.Ixberia", ConfigurationChanges=Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait)]
	public class SuggestionActivity : ABActivity
	{
		Button btnSubmit;

		public ProgressDialog progressDialog;
		public ProgressDialog thankDialog;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.Suggestions);
			
			setUpActionBar(Resources.GetString(Resource.String.suggestions));

			progressDialog = new ProgressDialog (this);
			progressDialog.Indeterminate = true;
			progressDialog.SetProgressStyle (ProgressDialogStyle.Spinner);
			progressDialog.SetMessage ("Loading...");
			progressDialog.SetCancelable (false);

			btnSubmit = FindViewById<Button>(Resource.Id.btn_submit);
			btnSubmit.Click += async (sender, e) => {

				// The fields are looked up on every click, so their text is read at the moment of
				// submitting.
				EditText txt_website_url = FindViewById<EditText>(Resource.Id.txt_website_url);
				EditText txt_twitter_account = FindViewById<EditText>(Resource.Id.txt_twitter_account);
				EditText txt_facebook = FindViewById<EditText>(Resource.Id.txt_facebook);
				EditText txt_youtube = FindViewById<EditText>(Resource.Id.txt_youtube);

				// One filled field is enough to submit. A field holding only spaces counts as
				// filled, because IsNullOrEmpty treats spaces as text.
				if(string.IsNullOrEmpty(txt_website_url.Text)
					&&string.IsNullOrEmpty(txt_twitter_account.Text)
					&&string.IsNullOrEmpty(txt_facebook.Text)
					&&string.IsNullOrEmpty(txt_youtube.Text))
				{
					AlertDialog.Builder builder = new AlertDialog.Builder(this);
			        builder.SetTitle(GetString(Resource.String.sug_empty_title));
					builder.SetMessage(GetString(Resource.String.sug_empty_msg));
					builder.SetPositiveButton(GetString(Resource.String.sug_success_btnClose), (senderAlert, args) => {
						txt_website_url.Text = "";
				        txt_twitter_account.Text = "";
				        txt_facebook.Text = "";
				        txt_youtube.Text = "";	
			      });
					builder.Create().Show();
					return;
				}


				progressDialog.Show();
				// The spinner covers the post. Arguments go in the order URL, key, user agent,
				// subject, website, Facebook, Twitter, YouTube, which differs from the order of
				// the lookups above.
				await Services.PostSuggestion(Constants.FEED_URL, 
						Constants.FEED_API_KEY, 
						Utils.GetUserAgent(this), 
						Constants.FEED_SUBJECT,
						txt_website_url.Text,
						txt_facebook.Text,
						txt_twitter_account.Text,
						txt_youtube.Text
					);
				progressDialog.Hide();

				AlertDialog.Builder builderPost = new AlertDialog.Builder(this);
				builderPost.SetTitle(GetString(Resource.String.sug_success_title));
				builderPost.SetMessage(GetString(Resource.String.sug_success_msg));
				// The fields are cleared only when the user closes the alert, not as soon as the
				// post completes.
				builderPost.SetPositiveButton(GetString(Resource.String.sug_success_btnClose), (senderAlert, args) => {
					txt_website_url.Text = "";
					txt_twitter_account.Text = "";
					txt_facebook.Text = "";
					txt_youtube.Text = "";	
				});
				Dialog dialog = builderPost.Create();
				dialog.Show();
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
