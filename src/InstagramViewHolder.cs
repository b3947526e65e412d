/*
 * Fills the shared view holder from an Instagram post: decoded name, raw message, an age label,
 * the avatar and an optional picture. The age label comes from a Unix-seconds timestamp, and the
 * picture height is scaled so its width matches the given width. The picture is loaded through the
 * application context without the memory cache, while the avatar uses the activity.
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
    public class InstagramViewHolder : ViewHolder
    {
        /// <summary>
        /// Turns Unix-seconds text into the largest whole unit of elapsed time; the helper is
        /// protected, so subclasses can reuse it.
        /// </summary>
        protected string getTimeDiffrence(string timestamp)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            DateTime date = epoch.AddSeconds(Double.Parse(timestamp));

            TimeSpan diffrence = DateTime.UtcNow.Subtract(date);

            int seconds = (int)diffrence.TotalSeconds;
            int minute = seconds / 60;
            int hour = minute / 60;
            // Days are counted from minutes, not hours: 7200 seconds gives 120 minutes, 2 hours
            // and day 0, so the result is "2h".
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
                // Under a minute, or for a future timestamp, the raw second count is returned, for
                // example "45s" or "-90s".
                return seconds + "s";
            }
        }

        public void bind(Instagram instagram, Activity context, int imageWidth)
        {
            String name = System.Net.WebUtility.HtmlDecode(instagram.name);
            String message = instagram.message;

            title.Text = name;
            description.Text = message;
            time.Text = System.Net.WebUtility.HtmlDecode(getTimeDiffrence(instagram.created_time));
            if (!string.IsNullOrEmpty(instagram.avatar))
            {
                // With no avatar URL the avatar view is left as it is.
                Com.Bumptech.Glide.Glide.With(context).Load(instagram.avatar).Into(avatar);
            }

            if (!string.IsNullOrEmpty(instagram.picture))
            {
                image.Visibility = ViewStates.Visible;
                // The int width divided by a double gives a fractional ratio: w "1080", h "1350"
                // and imageWidth 540 give 0.5 and a height of 675.
                double resizeRatio = imageWidth / Double.Parse(instagram.w);
                int newHeigth = (int)(int.Parse(instagram.h) * resizeRatio);
                int newWidth = int.Parse(instagram.w);

                image.LayoutParameters.Height = newHeigth;
                // Skipping the memory cache makes each bind fetch the picture through the other
                // cache layers rather than reuse an in-memory copy.
                Com.Bumptech.Glide.Glide.With(Android.App.Application.Context).Load(instagram.picture).SkipMemoryCache(true).Into(image);
            }
            else
            {
                image.Visibility = ViewStates.Gone;
            }
        }
    }
}
