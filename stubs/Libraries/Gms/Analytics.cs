// Stand-in for Google Play services Analytics (Android.Gms.Analytics): a tracker that prints each
// hit it sends as one GA line of its fields.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Gms.Analytics
{
    public class GoogleAnalytics : Java.Lang.Object
    {
        static GoogleAnalytics instance;

        GoogleAnalytics()
        {
        }

        public static GoogleAnalytics GetInstance(Context context)
        {
            if (instance == null)
            {
                instance = new GoogleAnalytics();
            }
            return instance;
        }

        public Tracker NewTracker(string trackingId)
        {
            return new Tracker(trackingId);
        }
    }

    public class Tracker : Java.Lang.Object
    {
        readonly string trackingId;

        internal Tracker(string trackingId)
        {
            this.trackingId = trackingId;
        }

        /// <summary>
        /// Unlike the real Tracker, which queues each hit to be sent to the Google Analytics
        /// servers, this stub sends nothing and only prints tid and the given fields, with each
        /// leading &amp; removed.
        /// </summary>
        public void Send(IDictionary<string, string> parameters)
        {
            var fields = new List<string> { "tid=" + trackingId };
            fields.AddRange(parameters.Select(p => p.Key.TrimStart('&') + "=" + p.Value));
            Console.WriteLine("GA: " + string.Join(" ", fields).Replace("\r", "").Replace("\n", "\\n"));
        }
    }

    public static class HitBuilders
    {
        public class EventBuilder : Java.Lang.Object
        {
            readonly Dictionary<string, string> fields = new Dictionary<string, string> { { "&t", "event" } };

            public EventBuilder SetCategory(string category)
            {
                fields["&ec"] = category;
                return this;
            }

            public EventBuilder SetAction(string action)
            {
                fields["&ea"] = action;
                return this;
            }

            public EventBuilder SetLabel(string label)
            {
                fields["&el"] = label;
                return this;
            }

            public IDictionary<string, string> Build()
            {
                return new Dictionary<string, string>(fields);
            }
        }
    }
}
