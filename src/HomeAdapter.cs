using System.Collections;
using Android.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using LorveTec.Core;
using Xamarin.Facebook.Ads;

namespace com.lorvetec.app
{
    /// <summary>
    /// The home list: native ads, the first news item as a large row with its title over the
    /// picture, and every later item as a small row.
    /// </summary>
    class HomeAdapter : BaseAdapter
    {
        private Activity mActivity;
        private ArrayList mListData;
        private int imageWidth;

        public HomeAdapter(Activity activity, ArrayList listData)
        {
            mActivity = activity;
            mListData = listData;

            DisplayMetrics displayMetrics = mActivity.ApplicationContext.Resources.DisplayMetrics;
            int valueInPixels = (int)(mActivity.Resources.GetDimension(Resource.Dimension.avatar_image_height) * 2.0 + mActivity.Resources.GetDimension(Resource.Dimension.right_margin) + mActivity.Resources.GetDimension(Resource.Dimension.left_margin_description));
            imageWidth = displayMetrics.WidthPixels - valueInPixels;
        }

        public override int Count
        {
            get { return mListData.Count; }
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
            if (mListData[position] is NativeAd)
            {
                return AdViewHolder.GetView(mActivity, (NativeAd)mListData[position], convertView, parent);
            }

            News news = (News)mListData[position];
            if (position == 0)
            {
                HomeViewHolder holder;
                if (convertView == null || !(convertView.Tag is HomeViewHolder))
                {
                    convertView = mActivity.LayoutInflater.Inflate(Resource.Layout.news_row_large, parent, false);
                    holder = new HomeViewHolder();
                    FindViews(holder, convertView);
                    convertView.Tag = holder;
                }
                else
                {
                    holder = (HomeViewHolder)convertView.Tag;
                }
                holder.bind(news, mActivity, imageWidth);
            }
            else
            {
                HomeViewHolderSmall holder;
                if (convertView == null || !(convertView.Tag is HomeViewHolderSmall))
                {
                    convertView = mActivity.LayoutInflater.Inflate(Resource.Layout.news_row, parent, false);
                    holder = new HomeViewHolderSmall();
                    FindViews(holder, convertView);
                    convertView.Tag = holder;
                }
                else
                {
                    holder = (HomeViewHolderSmall)convertView.Tag;
                }
                holder.bind(news, mActivity);
            }
            return convertView;
        }

        private void FindViews(ViewHolder holder, View row)
        {
            holder.title = row.FindViewById<TextView>(Resource.Id.title);
            holder.description = row.FindViewById<TextView>(Resource.Id.description);
            holder.time = row.FindViewById<TextView>(Resource.Id.time);
            holder.avatar = row.FindViewById<ImageView>(Resource.Id.avatar);
            holder.image = row.FindViewById<ImageView>(Resource.Id.image);
        }
    }
}
