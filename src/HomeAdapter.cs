using System.Collections;
using Android.App;
using Android.Views;
using LorveTec.Core;

namespace com.lorvetec.app
{
    /// <summary>
    /// The home list: native ads, the first news item as a large row with its title over the
    /// picture, and every later item as a small row.
    /// </summary>
    class HomeAdapter : PostAdapter
    {
        public HomeAdapter(Activity activity, ArrayList listData) : base(activity, listData)
        {
        }

        protected override View GetPostView(int position, View convertView, ViewGroup parent)
        {
            News news = (News)mListData[position];
            if (position == 0)
            {
                Holder<HomeViewHolder>(ref convertView, parent, Resource.Layout.news_row_large, Resource.Id.title, Resource.Id.image)
                    .bind(news, mActivity, imageWidth);
            }
            else
            {
                Holder<HomeViewHolderSmall>(ref convertView, parent, Resource.Layout.news_row, Resource.Id.title, Resource.Id.image)
                    .bind(news, mActivity);
            }
            return convertView;
        }
    }
}
