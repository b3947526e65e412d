// Stand-in for the Facebook Audience Network SDK (Xamarin.Facebook.Ads): a native ad that loads
// the network's test ad (this device is a test device: no ad server is reached) and the view that
// renders it as a "Sponsored" row.
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Xamarin.Facebook.Ads
{
    public interface IAd
    {
    }

    public interface IAdListener
    {
        void OnAdLoaded(IAd ad);
        void OnError(IAd ad, AdError adError);
        void OnAdClicked(IAd ad);
    }

    public class AdError : Java.Lang.Object
    {
    }

    public static class AdSettings
    {
        public static void AddTestDevice(string deviceIdHash)
        {
        }
    }

    public class NativeAd : Java.Lang.Object, IAd
    {
        IAdListener listener;

        public NativeAd(Context context, string placementId)
        {
        }

        internal string AdTitle { get; private set; }

        internal string AdSocialContext { get; private set; }

        public void SetAdListener(IAdListener listener)
        {
            this.listener = listener;
        }

        // Loading finishes on the UI loop with the test ad (or an error when the phone is offline).
        public void LoadAd()
        {
            new Handler(Looper.MainLooper).Post(() =>
            {
                if (!Network.IsOnline)
                {
                    if (listener != null)
                    {
                        listener.OnError(this, new AdError());
                    }
                    return;
                }
                AdTitle = "Test Ad";
                AdSocialContext = "Sponsored";
                if (listener != null)
                {
                    listener.OnAdLoaded(this);
                }
            });
        }
    }

    public class NativeAdViewAttributes : Java.Lang.Object
    {
        internal Color? BackgroundColor { get; private set; }

        internal Color? TitleTextColor { get; private set; }

        public NativeAdViewAttributes SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
            return this;
        }

        public NativeAdViewAttributes SetTitleTextColor(Color color)
        {
            TitleTextColor = color;
            return this;
        }

        public NativeAdViewAttributes SetButtonTextColor(Color color)
        {
            return this;
        }

        public NativeAdViewAttributes SetButtonColor(Color color)
        {
            return this;
        }
    }

    public static class NativeAdView
    {
        public enum Type
        {
            Height120
        }

        // A row holding the ad's text, e.g. "Sponsored: Test Ad".
        public static View Render(Context context, NativeAd nativeAd, Type type, NativeAdViewAttributes attributes)
        {
            var layout = new LinearLayout(context);
            var text = new TextView(context);
            text.Text = nativeAd.AdSocialContext + ": " + nativeAd.AdTitle;
            if (attributes != null && attributes.TitleTextColor.HasValue)
            {
                text.SetTextColor(attributes.TitleTextColor.Value);
            }
            if (attributes != null && attributes.BackgroundColor.HasValue)
            {
                layout.SetBackgroundColor(attributes.BackgroundColor.Value);
            }
            layout.AddView(text);
            return layout;
        }
    }
}

namespace Com.Facebook.Ads
{
    // Keeps the namespace in the assembly's metadata so that `using Com.Facebook.Ads;` compiles;
    // the app takes nothing from it.
    internal static class NamespaceAnchor
    {
    }
}
