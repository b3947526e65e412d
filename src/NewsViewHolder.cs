/*
 * Fills the shared view holder from a news item: decoded title, undecoded description, an age
 * label, the avatar and an optional picture. Items whose pic_r is 2.5 or more lose their picture;
 * any other picture is scaled to the given width.
 */
using System;
using Android.Widget;
using Android.Views;
using Android.App;
using Android.Graphics;
using Android.Runtime;
using LorveTec.Core;
using System.Net;

namespace com.lorvetec.app
{
    public class NewsViewHolder : ViewHolder
    {
        public void bind(News news, Activity context, int imageWidth)
        {
            String title = WebUtility.HtmlDecode(news.title);
            String description = news.description;

            this.title.Text = title;
            this.description.Text = description;
            this.time.Text = WebUtility.HtmlDecode(TimestampHelper.getTimeDiffrence(news.published));

            if (!string.IsNullOrEmpty(news.author_avatar))
            {
                Com.Bumptech.Glide.Glide.With(context).Load(news.author_avatar).Into(avatar);
            }

            if (news.pic_r >= 2.5)
            {
                // This changes the passed item, so later binds of the same item also see no image.
                news.image = null;
            }

            if (!string.IsNullOrEmpty(news.image))
            {
                image.Visibility = ViewStates.Visible;
                // The cast forces fractional division: pic_w 640, pic_h 480 and imageWidth 320
                // give 0.5 and a height of 240.
                double resizeRatio = (double)imageWidth / news.pic_w;
                int newHeigth = (int)(news.pic_h * resizeRatio);
                image.LayoutParameters.Height = newHeigth;
                Com.Bumptech.Glide.Glide.With(context).Load(news.image).Into(image);
            }
            else
            {
                image.Visibility = ViewStates.Gone;
            }
        }
    }
}
