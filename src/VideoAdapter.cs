/*
 * Binds each non-ad item, which must be a Video or the cast throws, to a VideoViewHolder in the
 * instagram_list_row layout, with userName as the title view, postImage as the image and
 * PostAdapter's image width.
 */
using System.Collections;
using Android.App;
using Android.Views;
using LorveTec.Core;

namespace com.lorvetec.app
{
    /// <summary>
    /// The video list: native ads and videos.
    /// </summary>
    class VideoAdapter : PostAdapter
    {
        public VideoAdapter(Activity activity, ArrayList listData) : base(activity, listData)
        {
        }

        protected override View GetPostView(int position, View convertView, ViewGroup parent)
        {
            Holder<VideoViewHolder>(ref convertView, parent, Resource.Layout.instagram_list_row, Resource.Id.userName, Resource.Id.postImage)
                .bind((Video)mListData[position], mActivity, imageWidth);
            return convertView;
        }
    }
}
