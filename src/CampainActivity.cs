/*
 * Shows a daily campaign fetched from a remote service, then sends the user on to the tab screen
 * or the welcome screen. OnCreate awaits the campaign data and fills the title and web view only
 * when the first result has both a title and a URL; otherwise it goes straight to startApp.
 * startApp picks the next activity from a subscription flag and a stored "welcome" preference,
 * writes a trial expiry in seconds since the Unix epoch, and finishes this activity. Resume and
 * pause are passed on to the App class.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using LorveTec.Core;

namespace com.lorvetec.app
{
    [Activity(Label = "CampainActivity", Theme = "@style/Theme.Rightnow", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class CampainActivity : ABActivity
    {
        protected async override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.CampainLayout);
            TextView title = FindViewById<TextView>(Resource.Id.campaintTitle);
            WebView webView = FindViewById<WebView>(Resource.Id.campaintWebview);
            ImageView close = FindViewById<ImageView>(Resource.Id.campaintCloseButton);

            // The fetch is awaited, so the screen shows its empty layout until the data arrives,
            // and only the first result is ever read.
            AppData appData = await Services.GetCampain(Constants.PARSE_URL, Utils.GetUserAgent(this), Constants.PARSE_APPLICATION_ID, Constants.PARSE_RESTAPI_KEY);
            if (appData.results.Count > 0)
            {
                // A campaign with only a title or only a URL counts as no campaign.
                if (appData.results[0].dailyCampaignTitle != null && appData.results[0].dailyCampaignURL != null)
                {
                    title.Text = appData.results[0].dailyCampaignTitle;
                    webView.LoadUrl(appData.results[0].dailyCampaignURL);
                }
                else
                {
                    startApp();
                }
            }
            else
            {
                startApp();
            }

            // The handler is attached after the await, so taps on close before the fetch completes
            // do nothing.
            close.Click += (sender, e) =>
            {
                startApp();
            };
        }

        private void startApp()
        {
            Intent returnIntent = new Intent(this, typeof(MainActivity));
            // Reports success to a caller that started this activity for a result.
            SetResult(Result.Ok, returnIntent);

            ISharedPreferences settings = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this);
            bool welcome = settings.GetBoolean("welcome", false);

            // With subscriptions off the tab screen opens and the expiry is rewritten on every
            // call, always ten years past the current time.
            if (Constants.TURN_OFF_SUBSCRIPTION)
            {
                StartActivity(typeof(TabGroupActivity));
                ISharedPreferencesEditor editor = settings.Edit();
                DateTime date = DateTime.UtcNow.AddYears(10);
                // The expiry is whole seconds since 1970-01-01, so a date of 1970-01-02 00:00
                // would store 86400.
                editor.PutLong("free_trial_expiry_date", (long)(date.Subtract(new DateTime(1970, 1, 1))).TotalSeconds);
                editor.Apply();
            }
            else if (welcome)
            {
                // Returning users keep the expiry written on their first run.
                StartActivity(typeof(TabGroupActivity));
            }
            else
            {
                // First run: mark the welcome as seen and start a trial of FREETRIAL_PERIOD days,
                // which goes through its text form to become a double day count.
                ISharedPreferencesEditor editor = settings.Edit();
                editor.PutBoolean("welcome", true);
                DateTime date = DateTime.UtcNow.AddDays(Double.Parse(Constants.FREETRIAL_PERIOD.ToString()));
                editor.PutLong("free_trial_expiry_date", (long)(date.Subtract(new DateTime(1970, 1, 1))).TotalSeconds);
                editor.Apply();

                StartActivity(typeof(WelcomeActivity));
            }
            // Closing this activity keeps it out of the back stack of the screen just started.
            Finish();
        }

        protected async override void OnResume()
        {
            base.OnResume();
            // The cast requires the application object to be App.
            await ((App)Application).OnApplicationResume();
        }

        protected async override void OnPause()
        {
            base.OnPause();
            await ((App)Application).OnApplicationPause();
        }
    }
}
