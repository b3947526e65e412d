/*
 * Named navigation ids from 0 to 8. They are static fields rather than constants, so they can be
 * reassigned at run time and cannot be used as switch case labels.
 */
using Android.Content;

using LorveTec.Core;

namespace com.lorvetec.app
{
    public class Navigator
    {
        public static int LOGIN = 0;
        public static int SHARE_WITH_FRIEND = 1;
        public static int GET_FULL_ACCESS = 2;
        public static int TEAM_SETTING = 3;
        public static int NEWS_SETTING = 4;
        public static int FEED_BACK = 5;
        public static int SUGGESTION = 6;
        public static int COUPON_CODE = 7;
        public static int ABOUT = 8;
    }
}
