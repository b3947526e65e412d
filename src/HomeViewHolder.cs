/*
 * Fills the shared view holder from a news item for the home list: decoded title and description,
 * an age label with the author, the avatar and an optional picture. Items whose pic_r is 2.5 or
 * more lose their picture, and narrow pictures keep their natural height.
 */
using System.Net;
using Android.App;
using Android.Content;
using Android.Provider;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using Android.Runtime;
using LorveTec.Core;

namespace com.lorvetec.app
{
    public class HomeViewHolder : ViewHolder
    {
        public void bind(News news, Activity context, int imageWidth)
        {
            var title = WebUtility.HtmlDecode(news.title);
            var description = WebUtility.HtmlDecode(news.description);

            this.title.Text = title;
            this.description.Text = description;
            // The age comes from TimestampHelper and the author name is appended after " by ".
            this.time.Text = System.Net.WebUtility.HtmlDecode(TimestampHelper.getTimeDiffrence(news.published) + " by " + news.author);

            if (!string.IsNullOrEmpty(news.author_avatar))
            {
                // A loading drawable stands in until the avatar arrives, and the else branch
                // clears any image left over from an earlier bind.
                Com.Bumptech.Glide.Glide.With(Android.App.Application.Context).Load(news.author_avatar).Placeholder(Resource.Drawable.loading).Into(avatar);
            }
            else
            {
                avatar.SetImageDrawable(null);
            }

            if (news.pic_r >= 2.5)
            {
                // This changes the passed item, so later binds of the same item also see no image.
                news.image = null;
            }

            if (!string.IsNullOrEmpty(news.image))
            {
                // Pictures 200 or more wide are scaled to the width: pic_w 400, pic_h 300 and
                // imageWidth 800 give a height of 600.
                if (news.pic_w >= 200)
                {
                    double resizeRatio = (double)imageWidth / news.pic_w;
                    int newHeigth = (int)(news.pic_h * resizeRatio);
                    image.LayoutParameters.Height = newHeigth;
                }
                else
                {
                    // Narrower pictures are left to size themselves.
                    image.LayoutParameters.Height = ViewGroup.LayoutParams.WrapContent;
                }
                Com.Bumptech.Glide.Glide.With(context).Load(news.image).Into(image);
                image.Visibility = ViewStates.Visible;
            }
            else
            {
                image.Visibility = ViewStates.Gone;
            }
        }
    }
}
