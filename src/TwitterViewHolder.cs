using System;
using System.Globalization;
using Android.App;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using LorveTec.Core;

namespace com.lorvetec.app
{
    /// <summary>
    /// Fills the shared view holder from a tweet: decoded name, raw text, an age label, the profile
    /// image and an optional picture scaled to the given width. The age is parsed from the tweet's
    /// date string.
    /// </summary>
    public class TwitterViewHolder : ViewHolder
    {

        private String getTimeDiffrence(String time)
        {
            //Sun Oct 25 17:39:21 +0000 2015
            IFormatProvider culture = CultureInfo.InvariantCulture;
            // The offset is matched as the literal text +0000, so any other offset makes parsing
            // fail.
            String twitterFormat = "ddd MMM dd HH:mm:ss '+0000' yyyy";
            try
            {
                // The parsed value is treated as UTC when subtracted from the current UTC time; a
                // tweet posted three hours ago gives 10800 seconds and "3h".
                DateTime date = DateTime.ParseExact(time, twitterFormat, culture);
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
            catch (FormatException)
            {
                Console.WriteLine("{0} is not in the correct format.", time);
            }

            return "";
        }
        public void bind(Tweet tweet, Activity context, int imageWidth)
        {
            String name = System.Net.WebUtility.HtmlDecode(tweet.name);
            String message = tweet.text;

            title.Text = name;
            description.Text = message;
            time.Text = System.Net.WebUtility.HtmlDecode(getTimeDiffrence(tweet.created_at));

            if (!string.IsNullOrEmpty(tweet.profile_image_url))
            {
                // With no profile image URL the avatar view is left as it is.
                Com.Bumptech.Glide.Glide.With(context).Load(tweet.profile_image_url).Into(avatar);
            }

            if (!string.IsNullOrEmpty(tweet.image))
            {
                image.Visibility = ViewStates.Visible;
                // Width and height arrive as text; w "1200", h "675" and imageWidth 600 give a
                // ratio of 0.5 and a height of 337 after truncation.
                double resizeRatio = imageWidth / Double.Parse(tweet.w);
                int newHeigth = (int)(int.Parse(tweet.h) * resizeRatio);
                int newWidth = int.Parse(tweet.w);

                image.LayoutParameters.Height = newHeigth;
                Com.Bumptech.Glide.Glide.With(context).Load(tweet.image).Into(image);
            }
            else
            {
                image.Visibility = ViewStates.Gone;
            }
        }
    }
}
