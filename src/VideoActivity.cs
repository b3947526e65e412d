/*
 * Fills the video tab from the feed service by giving FeedTabActivity a list, an adapter over it,
 * a fetch call and a way to describe one item. The list lives in the static
 * TabGroupActivity.videos, and the position array is static too, so both outlast any one instance
 * of this activity.
 */
using System.Collections;
using System.Threading.Tasks;
using Android.App;
using Android.Widget;
using LorveTec.Core;

namespace com.lorvetec.app
{
    /// <summary>
    /// The video tab's list of TabGroupActivity.videos; a tapped video opens in a web page.
    /// </summary>
    [Activity(Label = "VideoActivity", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class VideoActivity : FeedTabActivity
    {
        /// <summary>
        /// Static, so every instance of this activity shares the same two slots.
        /// </summary>
        private static readonly int[] position = new int[2];

        protected override ArrayList Items
        {
            get { return TabGroupActivity.videos; }
            set { TabGroupActivity.videos = value; }
        }

        protected override BaseAdapter CreateAdapter()
        {
            // The adapter keeps this list object; if Items is later set to a new list, the static
            // field changes but the adapter still holds the old one.
            return new VideoAdapter(this, TabGroupActivity.videos);
        }

        protected override string TimelineName
        {
            get { return "Video"; }
        }

        protected override int[] Position
        {
            get { return position; }
        }

        protected override async Task<ICollection> Fetch(string group, string before, bool refresh)
        {
            // Passes before and refresh through unchanged; the feed URL, key, subject and filter
            // all come from constants, and the user agent is built for this activity.
            return await Services.FetchVideo(Constants.FEED_URL, Constants.FEED_API_KEY, Utils.GetUserAgent(this), Constants.FEED_SUBJECT, group, TabGroupActivity.FILTER, before, refresh);
        }

        protected override string[] Describe(object item)
        {
            Video video = (Video)item;
            // Four strings in a fixed order: title, socialobject_id, link, id.
            return new[] { video.title, video.socialobject_id, video.link, video.id };
        }
    }
}
