/*
 * Builds row views for the Facebook list, reusing the Instagram row layout.
 */
using System.Collections;
using Android.App;
using Android.Views;
using LorveTec.Core;

namespace com.lorvetec.app
{
    /// <summary>
    /// The Facebook list: native ads and posts.
    /// </summary>
    class FacebookAdapter : PostAdapter
    {
        public FacebookAdapter(Activity activity, ArrayList listData) : base(activity, listData)
        {
        }

        protected override View GetPostView(int position, View convertView, ViewGroup parent)
        {
            // The item at position is cast to Facebook, so this must only be asked for post rows,
            // never for ad rows.
            Holder<FacebookViewHolder>(ref convertView, parent, Resource.Layout.instagram_list_row, Resource.Id.userName, Resource.Id.postImage)
                .bind((LorveTec.Core.Facebook)mListData[position], mActivity, imageWidth);
            return convertView;
        }
    }
}
