// Stand-in for the Facebook Android SDK's sharing (Xamarin.Facebook.Share.Model, .Share.Widget):
// the share dialog prints the content it was given as one FB-SHARE line.
using System;
using Android.App;

namespace Xamarin.Facebook.Share.Model
{
    public abstract class ShareContent : Java.Lang.Object
    {
        internal abstract string Describe();
    }

    public class ShareLinkContent : ShareContent
    {
        readonly string title;
        readonly global::Android.Net.Uri url;
        readonly string description;

        ShareLinkContent(Builder builder)
        {
            title = builder.contentTitle;
            url = builder.contentUrl;
            description = builder.contentDescription;
        }

        internal override string Describe()
        {
            return string.Format("link title={0}; url={1}; description={2}", title, url, description);
        }

        public class Builder : Java.Lang.Object
        {
            internal string contentTitle;
            internal global::Android.Net.Uri contentUrl;
            internal string contentDescription;

            public Builder SetContentTitle(string contentTitle)
            {
                this.contentTitle = contentTitle;
                return this;
            }

            public Builder SetContentUrl(global::Android.Net.Uri contentUrl)
            {
                this.contentUrl = contentUrl;
                return this;
            }

            public Builder SetContentDescription(string contentDescription)
            {
                this.contentDescription = contentDescription;
                return this;
            }

            public ShareLinkContent Build()
            {
                return new ShareLinkContent(this);
            }
        }
    }
}

namespace Xamarin.Facebook.Share.Widget
{
    using Xamarin.Facebook.Share.Model;

    public class ShareDialog : Java.Lang.Object
    {
        /// <summary>
        /// The activity passed here is ignored, since Show only prints; the Facebook SDK's dialog
        /// instead opens its own sharing screen over this activity.
        /// </summary>
        public ShareDialog(Activity activity)
        {
        }

        public void Show(ShareContent content)
        {
            Console.WriteLine("FB-SHARE: " + content.Describe().Replace("\r", "").Replace("\n", "\\n"));
        }
    }
}
