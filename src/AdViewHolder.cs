using Android.App;
using Android.Views;
using Android.Widget;
using Xamarin.Facebook.Ads;

namespace com.lorvetec.app
{
    /// <summary>
    /// Marks a row that shows a native ad.
    /// </summary>
    public class AdViewHolder : Java.Lang.Object
    {
        /// <summary>
        /// Renders a native ad into a native_ad_row as InstagramAdapter does, reusing convertView
        /// when it already is an ad row.
        /// </summary>
        public static View GetView(Activity activity, NativeAd nativeAd, View convertView, ViewGroup parent)
        {
            NativeAdViewAttributes nativeAdViewAttributes = new NativeAdViewAttributes();
            nativeAdViewAttributes.SetBackgroundColor(Android.Graphics.Color.ParseColor("#F6F8FB"));
            nativeAdViewAttributes.SetTitleTextColor(Android.Graphics.Color.ParseColor("#1A253C"));
            nativeAdViewAttributes.SetButtonTextColor(Android.Graphics.Color.ParseColor("#FFFFFF"));
            nativeAdViewAttributes.SetButtonColor(Android.Graphics.Color.ParseColor("#435F9C"));

            View adView = NativeAdView.Render(activity, nativeAd, NativeAdView.Type.Height120, nativeAdViewAttributes);
            if (convertView == null || !(convertView.Tag is AdViewHolder))
            {
                convertView = activity.LayoutInflater.Inflate(Resource.Layout.native_ad_row, parent, false);
                convertView.Tag = new AdViewHolder();
            }

            LinearLayout adContainer = convertView.FindViewById<LinearLayout>(Resource.Id.fbAdContainer);
            adContainer.RemoveAllViews();
            adContainer.AddView(adView);
            return convertView;
        }
    }
}
