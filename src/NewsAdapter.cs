using System.Collections;
using Android.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using LorveTec.Core;
using Xamarin.Facebook.Ads;

namespace com.lorvetec.app
{
    class NewsAdapter : BaseAdapter
    {
        private Activity mActivity;
        private ArrayList mListData;
        private int imageWidth;

        public NewsAdapter(Activity activity, ArrayList listData)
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

            NewsViewHolder holder;
            if (convertView == null || !(convertView.Tag is NewsViewHolder))
            {
                convertView = mActivity.LayoutInflater.Inflate(Resource.Layout.news_row, parent, false);
                holder = new NewsViewHolder();
                holder.title = convertView.FindViewById<TextView>(Resource.Id.title);
                holder.description = convertView.FindViewById<TextView>(Resource.Id.description);
                holder.time = convertView.FindViewById<TextView>(Resource.Id.time);
                holder.avatar = convertView.FindViewById<ImageView>(Resource.Id.avatar);
                holder.image = convertView.FindViewById<ImageView>(Resource.Id.image);
                convertView.Tag = holder;
            }
            else
            {
                holder = (NewsViewHolder)convertView.Tag;
            }
            holder.bind((News)mListData[position], mActivity, imageWidth);
            return convertView;
        }
    }
}
