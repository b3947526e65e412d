/*
 * Binds each feed item that is not an ad to a NewsViewHolder in the news_row layout, using the
 * image width PostAdapter derived from the screen; an item that is not News makes the cast throw.
 */
using System.Collections;
using Android.App;
using Android.Views;
using LorveTec.Core;

namespace com.lorvetec.app
{
    /// <summary>
    /// The other news list: native ads and news rows.
    /// </summary>
    class NewsAdapter : PostAdapter
    {
        public NewsAdapter(Activity activity, ArrayList listData) : base(activity, listData)
        {
        }

        protected override View GetPostView(int position, View convertView, ViewGroup parent)
        {
            Holder<NewsViewHolder>(ref convertView, parent, Resource.Layout.news_row, Resource.Id.title, Resource.Id.image)
                .bind((News)mListData[position], mActivity, imageWidth);
            return convertView;
        }
    }
}
