/*
 * Gives FeedTabActivity everything specific to Facebook posts: the shared post list, its adapter,
 * the scroll-position store, the server call, and how a post is described for analytics and for
 * opening.
 */
using System.Collections;
using System.Threading.Tasks;
using Android.App;
using Android.Widget;
using LorveTec.Core;

namespace com.lorvetec.app
{
    /// <summary>
    /// The Facebook tab's list of TabGroupActivity.facebooks; a tapped post opens in a web page.
    /// </summary>
    [Activity(Label = "FacebookActivity", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class FacebookActivity : FeedTabActivity
    {
        /// <summary>
        /// Static, so the list's scroll position survives when the activity is recreated. Slot 0
        /// holds the first row and slot 1 its top offset.
        /// </summary>
        private static readonly int[] position = new int[2];

        protected override ArrayList Items
        {
            get { return TabGroupActivity.facebooks; }
            set { TabGroupActivity.facebooks = value; }
        }

        protected override BaseAdapter CreateAdapter()
        {
            // FeedTabActivity creates the list before calling this, so the adapter gets the same
            // non-null ArrayList that later loads fill in place.
            return new FacebookAdapter(this, TabGroupActivity.facebooks);
        }

        protected override string TimelineName
        {
            get { return "Facebook"; }
        }

        protected override int[] Position
        {
            get { return position; }
        }

        protected override async Task<ICollection> Fetch(string group, string before, bool refresh)
        {
            return await Services.FetchFacebook(Constants.FEED_URL, Constants.FEED_API_KEY, Utils.GetUserAgent(this), Constants.FEED_SUBJECT, group, TabGroupActivity.FILTER, before, refresh);
        }

        protected override string[] Describe(object item)
        {
            LorveTec.Core.Facebook facebook = (LorveTec.Core.Facebook)item;
            // The order matters: FeedTabActivity shows [0] as the title, opens [2] as the link and
            // pages with [3] as the before id.
            return new[] { facebook.name, facebook.socialobject_id, facebook.link, facebook.id };
        }
    }
}
