// Stand-in for Glide (Com.Bumptech.Glide), the image loader: the ImageView is given the URL it
// should show (no download), or its placeholder when there is no URL.
using System;
using Android.Content;
using Android.Widget;

namespace Com.Bumptech.Glide
{
    public class Glide : Java.Lang.Object
    {
        public static RequestManager With(Context context)
        {
            return new RequestManager();
        }
    }

    public class RequestManager : Java.Lang.Object
    {
        internal RequestManager()
        {
        }

        public DrawableTypeRequest Load(string url)
        {
            return new DrawableTypeRequest(url);
        }
    }

    public class DrawableTypeRequest : Java.Lang.Object
    {
        readonly string url;
        int placeholderId;

        internal DrawableTypeRequest(string url)
        {
            this.url = url;
        }

        public DrawableTypeRequest Placeholder(int resourceId)
        {
            placeholderId = resourceId;
            return this;
        }

        // The memory cache holds nothing here, so skipping it changes nothing.
        public DrawableTypeRequest SkipMemoryCache(bool skip)
        {
            return this;
        }

        public void Into(ImageView view)
        {
            if (!string.IsNullOrEmpty(url))
            {
                view.SetImageURI(global::Android.Net.Uri.Parse(url));
            }
            else if (placeholderId != 0)
            {
                view.SetImageResource(placeholderId);
            }
            else
            {
                view.SetImageDrawable(null);
            }
        }
    }
}
