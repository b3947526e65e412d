/*
 * Shows each non-ad item, which must be a Tweet or the cast throws, in the instagram_list_row
 * layout, with userName as the title view and postImage as the image, bound through a
 * TwitterViewHolder.
 */
using System.Collections;
using Android.App;
using Android.Views;
using LorveTec.Core;

namespace com.lorvetec.app
{
    /// <summary>
    /// The Twitter list: native ads and tweets.
    /// </summary>
    class TwitterAdapter : PostAdapter
    {
        public TwitterAdapter(Activity activity, ArrayList listData) : base(activity, listData)
        {
        }

        protected override View GetPostView(int position, View convertView, ViewGroup parent)
        {
            Holder<TwitterViewHolder>(ref convertView, parent, Resource.Layout.instagram_list_row, Resource.Id.userName, Resource.Id.postImage)
                .bind((Tweet)mListData[position], mActivity, imageWidth);
            return convertView;
        }
    }
}
