// Stand-in for the Facebook Android SDK's app events (Xamarin.Facebook.AppEvents): every logged
// event is printed as one FB-EVENT line with its parameters.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Facebook.AppEvents
{
    public class AppEventsLogger : Java.Lang.Object
    {
        AppEventsLogger()
        {
        }

        // The SDK records the app's activation as its own event.
        public static void ActivateApp(Application application, string applicationId)
        {
            Print("fb_mobile_activate_app", new List<string> { "app_id=" + applicationId });
        }

        public static AppEventsLogger NewLogger(Context context)
        {
            return new AppEventsLogger();
        }

        public void LogEvent(string eventName)
        {
            Print(eventName, new List<string>());
        }

        public void LogEvent(string eventName, Bundle parameters)
        {
            var pairs = new List<string>();
            foreach (string key in parameters.KeySet())
            {
                pairs.Add(key + "=" + parameters.Get(key));
            }
            Print(eventName, pairs);
        }

        static void Print(string eventName, List<string> pairs)
        {
            Console.WriteLine("FB-EVENT: " + eventName + " {" + string.Join(", ", pairs).Replace("\r", "").Replace("\n", "\\n") + "}");
        }
    }
}
