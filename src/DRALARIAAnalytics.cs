/*
 * Sends each usage event to three places in turn: LorveTec.Core.Services.TrackEventAsync with a
 * hand-built JSON payload, the Facebook AppEventsLogger, and the Google Analytics tracker taken
 * from App.DefaultTracker. One lazily created instance holds sessionStart and the wasBackground
 * flag, so AppOpened must run before SessionEnd for the duration to cover the current session.
 * Every method awaits TrackEventAsync first; if that call throws, the Facebook and Google events
 * for the same call are not sent. AppOpened and SessionEnd cast the context itself to App, while
 * the timeline methods cast its ApplicationContext.
 */
using Android.Gms.Analytics;
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

using Xamarin.Facebook.AppEvents;


namespace com.lorvetec.app
{
	/// <summary>
	/// This class track the google analytics for the application
	/// </summary>

	public class DRALARIAAnalytics
	{
        /// <summary>
        /// Created on first read of Instance; the getter uses no locking.
        /// </summary>
        private static DRALARIAAnalytics instance;

		// Constant Google Analytic Name
		public const string EventAppOpened = "AppOpened";
		public const string EventNameSessionStarted = "SessionStarted";
		public const string EventNameSessionEnded = "SessionEnded";
		public const string MetaDataSessionStartTime = "StartTime";

		public const string EventNameDuration = "SessionDuration";

		public const string EventVisitedTimeline = "TimelineViews";
		public const string MetaDataTimelineName = "TimelineName";

        public const string EventVisitedDetail = "DetailViews";
        public const string MetaDataDetailItemId = "ItemId";
        public const string MetaDataTimelineDetailName = "TimelineDetailName";
        public const string MetaDataSocialId = "socialId";
        public const string MetaDataItemId = "ItemId";
        public const string MetaDataItemUrl = "url";
        public const string EventDetailView = "detailView";

        public const string MetaDataCreationFinishOption = "MessageType";

        public const string EventNameFacebookLoginError = "LoginError";
        public const string MetaDataFacebookLoginErrorMessage = "ErrorMessage";

        private DateTime sessionStart;

		/// <summary>
		/// Starts true so the first AppOpened call records an opening. AppOpened clears it, and
		/// SessionEnd sets it back so the next AppOpened records a new session.
		/// </summary>
		private bool wasBackground = true;

        /// <summary>
        /// Overwritten with App.DefaultTracker on every tracking call.
        /// </summary>
        private Tracker mTracker;

        /// <summary>
        /// Return the singleton instance of DRALARIAAnalytics class
        /// </summary>
        /// <value>The instance.</value>
        public static DRALARIAAnalytics Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DRALARIAAnalytics();
                }
                return instance;
            }
        }
			
       private DRALARIAAnalytics()
        {
			
		}

		/// <summary>
		/// Escapes a value for use inside a JSON string literal
		/// </summary>
		private static string EscapeJson(string value)
		{
			// Null stays null. Concatenating null into a string adds nothing, so a null value
			// becomes an empty JSON string.
			if (value == null)
			{
				return null;
			}
			// Backslashes are escaped before quotes, so the backslashes added for quotes are not
			// doubled.
			return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
		}

		/// <summary>
		/// Determine whether or not to track application opened and track it.
		/// </summary>
		public async Task AppOpened(Context context)
		{
			if (wasBackground)
			{
				wasBackground = false;

				sessionStart = DateTime.Now;
				await LorveTec.Core.Services.TrackEventAsync(EventAppOpened, Constants.PARSE_APPLICATION_ID, Constants.PARSE_RESTAPI_KEY, "{}", Constants.PARSE_URL);
                AppEventsLogger logger = AppEventsLogger.NewLogger(context);
				logger.LogEvent(EventAppOpened);

                // The context must be the App object itself, not an Activity, or this cast throws.
                var app = (App)context;
                mTracker = app.DefaultTracker;
                mTracker.Send(new HitBuilders.EventBuilder()
					.SetCategory(EventAppOpened)
					.SetAction(MetaDataSessionStartTime)
					.Build());
			}
		}

		/// <summary>
		/// Tracks the session end to measure user engaged time
		/// </summary>
		public async Task SessionEnd(Context context)
		{
            // Example: 1 h 5 min 7.456 s formats as "01:05:07.45", because milliseconds divided by
            // 10 gives hundredths. Hours are the total hours, so whole days are counted too.
            wasBackground = true;
            TimeSpan duration = DateTime.Now - sessionStart;
            var minutesDurationString = string.Format("{0:00}:{1:00}:{2:00}.{3:00}", (int)duration.TotalHours, duration.Minutes, duration.Seconds, duration.Milliseconds / 10);
			// The formatted duration holds only digits, colons and a dot, so it needs no escaping.
			string data = "{\"SessionDuration\": \"" + minutesDurationString + "\"}";

			// Track Event and Session Time
			await LorveTec.Core.Services.TrackEventAsync(EventNameSessionEnded, Constants.PARSE_APPLICATION_ID, Constants.PARSE_RESTAPI_KEY, data, Constants.PARSE_URL);
            AppEventsLogger logger = AppEventsLogger.NewLogger(context);
            Bundle p = new Bundle();
            p.PutString(EventNameDuration, minutesDurationString);
            logger.LogEvent(EventNameSessionEnded, p);

            var app = (App)context;
            mTracker = app.DefaultTracker;
            mTracker.Send(new HitBuilders.EventBuilder()
										.SetCategory(EventNameSessionEnded)
										.SetAction(EventNameDuration)
										.SetLabel(minutesDurationString)
										.Build());
		}

		/// <summary>
		/// Tracks the Timeline screen based on the timeline it is displaying
		/// </summary>
		public async Task TimelineVisited(Context context, string timelineOption)
		{
			// Only the JSON payload is escaped; Facebook and Google receive the raw
			// timelineOption.
			string jsonData = "{\"TimelineName\": \"" + EscapeJson(timelineOption) + "\"}";

			// Track Event
			await LorveTec.Core.Services.TrackEventAsync(EventVisitedTimeline, Constants.PARSE_APPLICATION_ID, Constants.PARSE_RESTAPI_KEY, jsonData, Constants.PARSE_URL);
            AppEventsLogger logger = AppEventsLogger.NewLogger(context);
            Bundle p = new Bundle();
            p.PutString(MetaDataTimelineName, timelineOption);
            logger.LogEvent(EventVisitedTimeline, p);

            // Going through ApplicationContext lets any Activity be passed in.
            var app = (App)context.ApplicationContext;
            mTracker = app.DefaultTracker;
            mTracker.Send(new HitBuilders.EventBuilder()
							.SetCategory(EventVisitedTimeline)
							.SetAction(MetaDataTimelineName)
							.SetLabel(timelineOption)
							.Build());
		}

        public async Task DetailTimeline(Context context, string title, string socialId, string itemUrl, string itemId)
		{
            // Each of the four values is escaped. For example, the title He said "hi" is stored as
            // He said \"hi\".
            string jsonData = "{\"TimelineDetailName\": \"" + EscapeJson(title) + "\",\"socialId\": \"" + EscapeJson(socialId) + "\",\"url\": \"" + EscapeJson(itemUrl) + "\",\"ItemId\": \"" + EscapeJson(itemId) + "\"}";

			// Track Event
			await LorveTec.Core.Services.TrackEventAsync(EventVisitedDetail, Constants.PARSE_APPLICATION_ID, Constants.PARSE_RESTAPI_KEY, jsonData, Constants.PARSE_URL);
            AppEventsLogger logger = AppEventsLogger.NewLogger(context);
            Bundle p = new Bundle();
            p.PutString(MetaDataSocialId, socialId);
            p.PutString(MetaDataItemUrl, itemUrl);
            p.PutString(MetaDataItemId, itemId);
            logger.LogEvent(EventVisitedDetail, p);


            var app = (App)context.ApplicationContext;
            mTracker = app.DefaultTracker;
            // The Google event carries only a category, with an empty action and no label.
            mTracker.Send(new HitBuilders.EventBuilder()
							.SetCategory(EventVisitedDetail)
                            .SetAction("")
							.Build());
		}
	}
}
