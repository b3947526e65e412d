/*
 * Sets up the process-wide services once and restores saved user state into Utils before any
 * activity starts. OnCreate initializes the Parse client, Parse's Facebook helper and the Facebook
 * SDK. It then loads the white list of ids and the favorite team, and activates Facebook app-event
 * logging. The white list comes from the "whiteList" string set in default shared preferences when
 * present, otherwise from the id elements of a bundled raw XML resource. OnApplicationResume and
 * OnApplicationPause are public hooks that report session activity to DRALARIAAnalytics, and the
 * pause hook reports an end only when another package's activity is on top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using Android.App;
using Android.Runtime;
using Android.Preferences;
using Android.Content;

using LorveTec.Core;
using System.Threading.Tasks;
using Android.Gms.Analytics;

using Parse;
using Android.Content.PM;
using Android.Util;
using Android.OS;
using Xamarin.Facebook;
using Xamarin.Facebook.AppEvents;

namespace com.lorvetec.app
{
    [Application]
    public class App : Application
    {
        public DateTime sessionStart;

        Tracker mTracker;


        public bool wasBackground = true;

        public App(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Builds the Google Analytics tracker on the first read and hands back that same instance
        /// on every later read.
        /// </summary>
        public Tracker DefaultTracker
        {
            get
            {
                if (mTracker == null)
                {
                    GoogleAnalytics analytics = GoogleAnalytics.GetInstance(this);
                    mTracker = analytics.NewTracker(Constants.GOOGLE_ANALYTICS_TRACKING_ID);
                }
                return mTracker;
            }
        }

        public override async void OnCreate()
        {
            base.OnCreate();

            // The Parse client is configured first, and the Facebook pieces that follow reuse the
            // same Facebook app id constant.
            ParseClient.Initialize(new ParseClient.Configuration
            {
               
                ApplicationId = Constants.PARSE_APPLICATION_ID,
                Server = Constants.PARSE_URL,
                WindowsKey = Constants.PARSE_NET_KEY,
            });
          
            ParseFacebookUtils.Initialize(Constants.FACEBOOK_APP_ID);
            FacebookSdk.SdkInitialize(this.ApplicationContext);
           
          

            // White list and favorite team are pushed into Utils here so screens that read them
            // from Utils find them already set.
            SetUpWhiteList();
            SetFavoriteTeam();

            AppEventsLogger.ActivateApp(this, Constants.FACEBOOK_APP_ID);
        }

        public override async void OnTerminate()
        {
            base.OnTerminate();
            // Reports the session end after the base call; because the method is async void,
            // nothing waits for this call to finish.
            await DRALARIAAnalytics.Instance.SessionEnd(this);
        }

        public async Task OnApplicationResume()
        {
            await DRALARIAAnalytics.Instance.AppOpened(this);
        }

        public async Task OnApplicationPause()
        {
            // A session end is reported only when the top task now belongs to another package or
            // no task is returned.
            if (IsAppBroughtToBackground())
            {
                await DRALARIAAnalytics.Instance.SessionEnd(this);
            }
        }

        private void SetUpWhiteList()
        {
            // A null default makes a missing key come back as null, which selects the bundled
            // fallback list below.
            var list = PreferenceManager.GetDefaultSharedPreferences(this).GetStringSet("whiteList", null);
            if (list != null)
            {
                Utils.SetWhiteList(list.ToList());
            }
            else
            {
                string content;
                // The fallback list is a raw resource read whole as text and then parsed as XML.
                using (var reader = new StreamReader(Resources.OpenRawResource(com.lorvetec.app.Resource.Drawable.default_whitelist)))
                {
                    content = reader.ReadToEnd();
                }

                var doc = new XmlDocument();
                doc.LoadXml(content);

                // Every id element anywhere in the document adds its trimmed text, in document
                // order with duplicates kept, so an element holding " 42 " yields "42".
                var ids = doc.GetElementsByTagName("id");
                var favoriteIds = new List<string>();

                foreach (XmlNode id in ids)
                {
                    favoriteIds.Add(id.InnerText.Trim());
                }

                Utils.SetWhiteList(favoriteIds);
            }
        }

        private void SetFavoriteTeam()
        {
            var prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            // Id and name are read and applied independently; a missing key leaves the matching
            // Utils value untouched.
            var id = prefs.GetString("favorite_team_id",null);

            if (id != null)
            {
                Utils.SetFavoriteTeamId(id);
            }

            var name = prefs.GetString("favorite_team_name", null);

            if (name != null)
            {
                Utils.SetFavoriteTeamName(name);
            }
        }

        private bool IsAppBroughtToBackground()
        {
            // Asks only for the single top task; the app counts as backgrounded when that task's
            // top activity is from another package or when the list is empty.
            var am = (ActivityManager)this.GetSystemService(Context.ActivityService);
            var taskInfo = am.GetRunningTasks(1);
            if (taskInfo.Count > 0)
            {
                var top = taskInfo[0].TopActivity;
                if (top.PackageName != this.PackageName)
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
            return false;
        }

    }
}
