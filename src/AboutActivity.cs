/*
 * Shows the about screen with two tappable text views. Each one opens WebViewActivity with the app
 * name as its "title" extra and a link string resource as its "link" extra. The resume and pause
 * overrides hand control to the App object's application-level hooks.
 */
namespace com.lorvetec.app
{
	using Android.App;
	using Android.Content.PM;
	using Android.OS;
	using Android.Text;
	using Android.Widget;
	using Android.Content;

	[Activity(Label = "AboutActivity", Theme = "@style/Theme.Rightnow", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
	public class AboutActivity : ABActivity
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.about);

			setUpActionBar(this.Resources.GetString(Resource.String.header_about));

			TextView txtAbout = this.FindViewById<TextView>(Resource.Id.txtAbout);
            // The page opened on tap comes from the about_link resource. It is separate from the
            // address written in the HTML set below.
            txtAbout.Click += (object sender, System.EventArgs e) =>
            {
                var webIntent = new Intent(this, typeof (WebViewActivity));
                webIntent.PutExtra("title", this.GetString(Resource.String.app_name));
                webIntent.PutExtra("link", this.GetString(Resource.String.about_link));
                this.StartActivity(webIntent);
            };
            // Html.FromHtml turns the anchor markup into styled text for display only. Navigation
            // is decided by the click handler above.
            txtAbout.TextFormatted = Html.FromHtml("Visit <a href=\"http://www.teamfeed.example\">www.teamfeed.example</a> for more info.");

			TextView txtAdchoice = this.FindViewById<TextView>(Resource.Id.txtAdchoice);
			txtAdchoice.Click += (object sender, System.EventArgs e) =>
			{
				var webIntent = new Intent(this, typeof (WebViewActivity));
				webIntent.PutExtra("title", this.GetString(Resource.String.app_name));
				webIntent.PutExtra("link", this.GetString(Resource.String.adchoice_link));
				this.StartActivity(webIntent);
			};
			txtAdchoice.TextFormatted = Html.FromHtml("Learn about Ad Choices adverts <a href=\"https://m.facebook.com/ads/ad_choices\">here.</a>");;
		}

		/// <summary>
		/// The base call runs first, then the App's resume hook is awaited. Every activity in this
		/// app repeats this pair in OnResume and OnPause.
		/// </summary>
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
