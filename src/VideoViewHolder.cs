/*
 * Fills the shared view holder from a video: decoded title, raw content, an age label, the avatar
 * and an optional thumbnail scaled to the given width. The update time arrives as Unix-seconds
 * text and is turned into a date before TimestampHelper formats it.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using LorveTec.Core;

namespace com.lorvetec.app
{
    public class VideoViewHolder : ViewHolder
    {
        public void bind(Video video, Activity context, int imageWidth)
        {
            String title = System.Net.WebUtility.HtmlDecode(video.title);
            String description = video.content;

            this.title.Text = title;
            this.description.Text = description;

            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // The seconds count is added to 1970-01-01, so "86400" gives 1970-01-02.
            DateTime date = epoch.AddSeconds(Double.Parse(video.updated));
            this.time.Text = TimestampHelper.getTimeDiffrence(date);

            if (!string.IsNullOrEmpty(video.avatar))
            {
                Com.Bumptech.Glide.Glide.With(context).Load(video.avatar).Into(avatar);
            }

            if (!string.IsNullOrEmpty(video.image))
            {
                image.Visibility = ViewStates.Visible;
                // w "1280", h "720" and imageWidth 640 give a ratio of 0.5 and a height of 360.
                double resizeRatio = imageWidth / Double.Parse(video.w);
                int newHeigth = (int)(int.Parse(video.h) * resizeRatio);
                int newWidth = int.Parse(video.w);
                image.LayoutParameters.Height = newHeigth;
                Com.Bumptech.Glide.Glide.With(context).Load(video.image).Into(image);
            }
            else
            {
                image.Visibility = ViewStates.Gone;
            }
        }
    }
}
