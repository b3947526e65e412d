/*
 * Fills a small news row from a News item. It decodes HTML entities in the title, description and
 * byline, and loads the author avatar and story image with Glide using the application context.
 * Images whose pic_r is 2.5 or more are dropped, and the image view is hidden whenever no image
 * remains.
 */
using LorveTec.Core;
using System;
using System.Net;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Java.IO;
using Java.Lang;
using Xamarin.InAppBilling;
using Android.Graphics.Drawables;
using Android.Gms.Analytics;
using Com.Bumptech.Glide;
using Com.Facebook.Ads;
using Xamarin.Facebook;
using Xamarin.Facebook.AppEvents;
using Color = Android.Graphics.Color;
using Uri = Android.Net.Uri;
using Xamarin.Facebook.Login.Widget;
using Xamarin.Facebook.Share.Widget;
using Xamarin.Facebook.Login;
using Xamarin.Facebook.Share.Model;

namespace com.lorvetec.app
{
    public class HomeViewHolderSmall : ViewHolder
    {

        public void bind(LorveTec.Core.News news, Activity activity)
        {
            var htmlTitle = WebUtility.HtmlDecode(news.title);
            var htmlDescription = WebUtility.HtmlDecode(news.description);
            title.Text = htmlTitle;
            description.Text = htmlDescription;

            // The byline is the relative time from TimestampHelper, then " by " and the author,
            // decoded as one string.
            time.Text = WebUtility.HtmlDecode(TimestampHelper.getTimeDiffrence(news.published) + " by " + news.author);

            // With no avatar URL, the avatar view is left as it is.
            if (!string.IsNullOrEmpty(news.author_avatar))
            {
                Glide.With(Android.App.Application.Context).Load(news.author_avatar).Placeholder(Resource.Drawable.round_bg_stateful).Into(avatar);
            }

            // This clears image on the News object itself, so later binds of the same item also
            // drop it. Example: pic_r 3.0 hides the image; 2.4 loads it.
            if (news.pic_r >= 2.5) // filter big picture on mobile screen
            {
                news.image = null;
            }

            if (!string.IsNullOrEmpty(news.image))
            {
                Glide.With(Android.App.Application.Context).Load(news.image).Into(image);
                image.Visibility = ViewStates.Visible;
            }
            else
            {
                image.Visibility = ViewStates.Gone; // remove a image view if there is no picture
            }
        }
    }
}
