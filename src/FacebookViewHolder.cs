/*
 * Fills the shared view holder fields from a Facebook post: decoded name, raw message, an age
 * label and the avatar and picture images. The age label comes from a Unix-seconds timestamp, and
 * the picture is shown only when it has a URL, with its height scaled to fit the given width.
 */
using System;
using System.Net;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using LorveTec.Core;

namespace com.lorvetec.app
{
    public class FacebookViewHolder : ViewHolder
    {

        /// <summary>
        /// Gives elapsed time in the largest whole unit: 90000 seconds gives 1500 minutes and 25
        /// hours, and since day is 1500 / 1440 = 1 the result is "1d". A timestamp in the future
        /// yields a negative count in seconds.
        /// </summary>
        private String getTimeDiffrence(string timestamp)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            DateTime date = epoch.AddSeconds(Double.Parse(timestamp));

            TimeSpan diffrence = DateTime.UtcNow.Subtract(date);

            int seconds = (int)diffrence.TotalSeconds;
            int minute = seconds / 60;
            int hour = minute / 60;
            int day = minute / 1440;

            if (day > 0)
            {
                return day + "d";
            }
            else if (hour > 0)
            {
                return hour + "h";
            }
            else if (minute > 0)
            {
                return minute + "m";
            }
            else
            {
                return seconds + "s";
            }
        }
        public void bind(Facebook facebook, Activity context, int imageWidth)
        {
            String name = System.Net.WebUtility.HtmlDecode(facebook.name);
            String message = facebook.message;

            title.Text = name;
            description.Text = message;
            time.Text = System.Net.WebUtility.HtmlDecode(getTimeDiffrence(facebook.created_time));

            if (!string.IsNullOrEmpty(facebook.avatar))
            {
                // With no avatar URL the avatar view is left as it is.
                Com.Bumptech.Glide.Glide.With(context).Load(facebook.avatar).Into(avatar);
            }

            if (!string.IsNullOrEmpty(facebook.picture))
            {
                image.Visibility = ViewStates.Visible;
                // Width and height arrive as text; with w "300", h "200" and imageWidth 600 the
                // ratio is 2.0 and the height becomes 400.
                double resizeRatio = imageWidth / Double.Parse(facebook.w);
                int newHeigth = (int)(int.Parse(facebook.h) * resizeRatio);
                int newWidth = int.Parse(facebook.w);

                image.LayoutParameters.Height = newHeigth;
                Com.Bumptech.Glide.Glide.With(context).Load(facebook.picture).Into(image);
            }
            else
            {
                image.Visibility = ViewStates.Gone;
            }
        }
    }
}
