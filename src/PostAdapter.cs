using System.Collections;
using Android.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Xamarin.Facebook.Ads;

namespace com.lorvetec.app
{
    /// <summary>
    /// The rows of a feed list: native ads as InstagramAdapter shows them, and every other item
    /// through the view holder its adapter binds, with images as wide as InstagramAdapter's.
    /// </summary>
    abstract class PostAdapter : BaseAdapter
    {
        protected Activity mActivity;
        protected ArrayList mListData;
        protected int imageWidth;

        protected PostAdapter(Activity activity, ArrayList listData)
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
            return GetPostView(position, convertView, parent);
        }

        protected abstract View GetPostView(int position, View convertView, ViewGroup parent);

        /// <summary>
        /// The holder of convertView when it is a T; otherwise convertView becomes a new row of the
        /// layout, with a T holding its views (title, time, description, avatar and image).
        /// </summary>
        protected T Holder<T>(ref View convertView, ViewGroup parent, int layout, int titleId, int imageId) where T : ViewHolder, new()
        {
            if (convertView != null && convertView.Tag is T)
            {
                return (T)convertView.Tag;
            }
            convertView = mActivity.LayoutInflater.Inflate(layout, parent, false);
            T holder = new T();
            holder.title = convertView.FindViewById<TextView>(titleId);
            holder.time = convertView.FindViewById<TextView>(Resource.Id.time);
            holder.description = convertView.FindViewById<TextView>(Resource.Id.description);
            holder.avatar = convertView.FindViewById<ImageView>(Resource.Id.avatar);
            holder.image = convertView.FindViewById<ImageView>(imageId);
            convertView.Tag = holder;
            return holder;
        }
    }
}
