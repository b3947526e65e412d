/*
 * Feeds a list view the rows of a drawer, one drawer_list_item row per entry, showing the entry's
 * title and, for a positive icon id, its icon. The entry list is held by reference, so Count and
 * GetView read it anew on every call. A recycled row passed in as convertView is rebound rather
 * than inflated again.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace com.lorvetec.app
{
    /// <summary>
    /// A drawer's rows: each entry's icon (none for 0) and title. The right drawer's entries are
    /// NavDrawerItems too.
    /// </summary>
    public class NavDrawerListAdapter : BaseAdapter
    {
        private Context context;
        /// <summary>
        /// Held as given, not copied; NavRightListAdapter can pass its List&lt;NavRightItem&gt;
        /// here because IReadOnlyList is covariant.
        /// </summary>
        private IReadOnlyList<NavDrawerItem> navDrawerItems;

        public NavDrawerListAdapter(Context context, IReadOnlyList<NavDrawerItem> navDrawerItems)
        {
            this.context = context;
            this.navDrawerItems = navDrawerItems;
        }

        public override int Count
        {
            get { return navDrawerItems.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            // The position doubles as the id, so an entry's id changes if the list is reordered.
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (convertView == null)
            {
                convertView = LayoutInflater.From(context).Inflate(Resource.Layout.drawer_list_item, parent, false);
            }

            NavDrawerItem item = navDrawerItems[position];
            ImageView icon = convertView.FindViewById<ImageView>(Resource.Id.icon);
            convertView.FindViewById<TextView>(Resource.Id.title).Text = item.Title;
            // Only a positive value is used as a resource id; 0 or a negative one hides the icon.
            // Visibility is set in both branches because a recycled row may still show the
            // previous entry's icon.
            if (item.Icon > 0)
            {
                icon.SetImageResource(item.Icon);
                icon.Visibility = ViewStates.Visible;
            }
            else
            {
                icon.Visibility = ViewStates.Gone;
            }
            return convertView;
        }
    }
}
