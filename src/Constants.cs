/*
 * Compile-time settings read across the app: server addresses and keys, ad placement, subscription
 * products, feature switches, feed request calls and ad spacing in lists.
 */
namespace com.lorvetec.app
{
    /// <summary>
    /// The app's settings. The servers are on this machine: parse-server (stubs/parse-server) and
    /// the feed server (stubs/FeedServer).
    /// </summary>
    public static class Constants
    {
        public const string GOOGLE_ANALYTICS_TRACKING_ID = "UA-00000000-1";

        public const string PARSE_APPLICATION_ID = "lorvetec-app";
        public const string PARSE_URL = "http://127.0.0.1:1337/parse/";
        public const string PARSE_NET_KEY = "lorvetec-dotnet-key";
        public const string PARSE_RESTAPI_KEY = "lorvetec-rest-key";

        public const string FACEBOOK_APP_ID = "100000000000001";
        public const string FB_PLACEMENT_ID = "100000000000001_200000000000002";

        public const string IAB_KEY = "lorvetec-play-public-key";
        public const string YEARLY_SUBSCRIPTION = "yearly_subscription";
        public const string QUARTERLY_SUBSCRIPTION = "quarterly_subscription";
        public const bool TURN_OFF_SUBSCRIPTION = false;
        public const int FREETRIAL_PERIOD = 7;

        /// <summary>
        /// When true, FeedTabActivity's GetGroup uses the favourite team's group whenever one is
        /// set.
        /// </summary>
        public const bool ENABLE_HOME_MENU = true;
        public const bool DISPLAY_FEATURED_CONTENT = true;

        /// <summary>
        /// Services joins paths straight onto FEED_URL and PARSE_URL, so both must keep their
        /// trailing slash.
        /// </summary>
        public const string FEED_URL = "http://127.0.0.1:5080/";
        public const string FEED_API_KEY = "lorvetec-feed-key";
        public const string FEED_SUBJECT = "teamfeed";
        /// <summary>
        /// The group FeedTabActivity falls back to when no group has been chosen.
        /// </summary>
        public const string STARTUP_API_CALL = "group=all";
        public const string FEATURED_CONTENT_API_CALL = "featured";
        public const string SETTINGS_API_CALL = "sources";
        public const string HOME_MENU_LIST = "teams";

        /// <summary>
        /// FeedTabActivity puts its first native ad at index 3 and then one every 8 items (3, 11,
        /// 19 and so on). Each slot is used only while the list is longer than the slot's index.
        /// </summary>
        public const int Initial_Ad_Display_Position_FBAds = 3;
        public const int Ad_Separation_FB_NATIVE_ADS = 8;
        public const int Initial_Ad_Display_Position_Featured = 2;
        public const int Ad_Separation_Featured = 6;

        public const string Share_App_Link = "https://play.google.com/store/apps/details?id=com.lorvetec.app";
    }
}
