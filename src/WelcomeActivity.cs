/*
 * Shows the welcome screen and starts the first-time setup flow. Its enter button opens
 * LoginActivity and finishes this activity, so back does not return here.
 */
namespace com.lorvetec.app
{
	using System;

	using Android.App;
	using Android.Content.PM;
	using Android.OS;
	using Android.Widget;
	using Android.Content;

	[Activity(Label = "WelcomeActivity", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, Theme = "@android:style/Theme.Black.NoTitleBar.Fullscreen")]
	public class WelcomeActivity : ABActivity
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.welcome);

			// RegisterActivity and SettingActivity read this flag to show their Next buttons and
			// choose their back navigation.
			TabGroupActivity.IsFirstTime = true;

			ImageView btnEnter = this.FindViewById<ImageView>(Resource.Id.btnEnter);
			btnEnter.Click += (sender, e) =>
			{
				var intent = new Intent (this, typeof (LoginActivity));
				intent.AddFlags(ActivityFlags.ClearTop);
				StartActivity(intent);
				Finish();
			};
		}

		protected override async void OnResume()
		{
			base.OnResume();
			await ((App)this.Application).OnApplicationResume();
		}

		protected override async void OnPause()
		{
			base.OnPause();
			await ((App)this.Application).OnApplicationPause();
		}
	}
}
