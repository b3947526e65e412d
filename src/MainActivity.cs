/*
 * Splash entry point that decides where a launch goes. It initializes Firebase, then opens the
 * campaign screen at once if the launch came from a push message or if no campaign has been shown
 * since today's local midnight. Otherwise it waits five seconds on a System.Threading.Timer and
 * hands off to Onboarding, which sends returning users to the tab screen and first-time users to
 * the welcome screen after storing a free-trial expiry. Stored times are Unix seconds in the
 * default shared preferences.
 */
using System.Threading;
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Content.PM;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Graphics;
using System;
using Android.Gms.AppInvite;
using Firebase;
using Firebase.Iid;
using Firebase.Messaging;
using Android.Preferences;
using Android.Provider;

namespace com.lorvetec.app{	    
    [Activity(Theme = "@style/Theme.Splash", MainLauncher = true, NoHistory = true, ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
	public class MainActivity : Activity
	{
        Timer timer;

		protected override void  OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
            FirebaseApp.InitializeApp(this);
            bool valid = false;
            // A google.message_id key in the launch extras marks a launch from a Firebase message.
            if (Intent.Extras!=null)
            {
                foreach (string key in Intent.Extras.KeySet())
                {  
                    if (key.Equals("google.message_id"))
                        valid = true;                  
                }
            }

            ISharedPreferences pref = PreferenceManager.GetDefaultSharedPreferences(this);
            long lastCampaignSentDate = pref.GetLong("lastDailyCampaign", 0);
            // lastDate is today's local midnight as UTC Unix seconds. A stored 0 on first run, or
            // any time from before midnight, is smaller, so the campaign shows once per local day.
            // The current time is what gets stored, so a second launch on the same day compares
            // greater and skips it.
            long lastDate = (long)(DateTime.Today.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds;
            long nowDate = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            if (lastCampaignSentDate < lastDate)
            {
                valid = true;
                ISharedPreferencesEditor editor = pref.Edit();
                editor.PutLong("lastDailyCampaign", nowDate);
                editor.Apply();
            }

            if (valid)
            {
                Intent campaignIntent = new Intent(this, typeof(CampainActivity));
                this.StartActivity(campaignIntent);
            }
            else
            {
                // The timer first fires after 5000 ms, and Onboarding disposes it on that first
                // call.
                timer = new Timer(Onboarding, null, 5000, 5000);
            }
		}

        /// <summary>
        /// Runs on a thread-pool thread from the timer, not on the UI thread.
        /// </summary>
        void Onboarding(object state)
        {
            timer.Dispose();
            ISharedPreferences pref = PreferenceManager.GetDefaultSharedPreferences(this);
            bool welcome = pref.GetBoolean("welcome",false);
            // With subscriptions turned off, the trial expiry is set ten years ahead and the
            // welcome flag is neither read nor written.
            if(Constants.TURN_OFF_SUBSCRIPTION)
            {
                this.StartActivity(typeof(TabGroupActivity));
                ISharedPreferencesEditor editor = pref.Edit();
                DateTime date = DateTime.UtcNow.AddYears(10);
                editor.PutLong("free_trial_expiry_date",(long)(date - new DateTime(1970, 1, 1)).TotalSeconds);
                editor.Apply();
                return;
            }
            if (welcome)
                this.StartActivity(typeof(TabGroupActivity));
            else
            {
                ISharedPreferencesEditor editor = pref.Edit();
                editor.PutBoolean("welcome", true);
                // FREETRIAL_PERIOD becomes a day count through its string form. With 7, the expiry
                // is the current UTC time plus seven days.
                DateTime date = DateTime.UtcNow.AddDays(double.Parse(Constants.FREETRIAL_PERIOD.ToString()));
                editor.PutLong("free_trial_expiry_date", (long)(date - new DateTime(1970, 1, 1)).TotalSeconds);
                editor.Apply();
                this.StartActivity(typeof(WelcomeActivity));
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The splash left before its timer fired: no next screen opens.
            timer?.Dispose();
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

		public bool IsPlayServicesAvailable()
		{
			// Any result other than Success yields false.
			int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
			if (resultCode != ConnectionResult.Success)
			{
				return false;
			}
			else
			{			
				return true;
			}
		}
	}
}
