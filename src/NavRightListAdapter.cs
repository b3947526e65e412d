using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace com.lorvetec.app
{
    public class NavRightListAdapter : BaseAdapter
    {
        private Context context;
        private List<NavRightItem> navRightItems;

        public NavRightListAdapter(Context context, List<NavRightItem> navRightItems)
        {
            this.context = context;
            this.navRightItems = navRightItems;
        }

        public override int Count
        {
            get { return navRightItems.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (convertView == null)
            {
                convertView = LayoutInflater.From(context).Inflate(Resource.Layout.drawer_list_item, parent, false);
            }

            NavRightItem item = navRightItems[position];
            ImageView icon = convertView.FindViewById<ImageView>(Resource.Id.icon);
            convertView.FindViewById<TextView>(Resource.Id.title).Text = item.Title;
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
