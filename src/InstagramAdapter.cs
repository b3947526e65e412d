/*
 * Binds the shared feed list to list rows for InstagramActivity, mixing two kinds of row. Items
 * that are native ads are rendered into a reusable ad row. Every other item is cast to Instagram
 * and bound through a cached view holder, using a post image width computed once from the screen
 * width.
 */
using System;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using System.Collections;
using Android.OS;
using LorveTec.Core;
using Xamarin.Facebook.Ads;
using Android.Graphics;
using Android.Content.Res;
using System.Globalization;

namespace com.lorvetec.app
{
	class InstagramAdapter: BaseAdapter
	{
		private Activity mActivity;
		/// <summary>
		/// This is the same list object the activity changes, so edits show up after
		/// NotifyDataSetChanged without creating a new adapter.
		/// </summary>
		private ArrayList mListData;
		private NumberFormatInfo provider;
		private int screen_width;
		private int valueInPixels;
		private int imageWidth;
		public InstagramAdapter (Activity activty, ArrayList listData)
		{
			mActivity = activty;
			mListData = listData;
			provider = new NumberFormatInfo ();
			provider.NumberDecimalSeparator = ".";

			DisplayMetrics displayMetrics = mActivity.ApplicationContext.Resources.DisplayMetrics;
			screen_width = displayMetrics.WidthPixels;
			// Space used beside the image: twice the avatar height plus the right margin and the
			// left description margin, read as pixels. Example: on a 1080 px screen with 200 px of
			// such space the image is 880 px wide.
			valueInPixels = (int)(mActivity.Resources.GetDimension (Resource.Dimension.avatar_image_height) * 2.0 + mActivity.Resources.GetDimension (Resource.Dimension.right_margin) + mActivity.Resources.GetDimension (Resource.Dimension.left_margin_description));
			imageWidth = screen_width - valueInPixels;
		}

		public override int Count {
			get {
				return mListData.Count;
			}
		}

		public override Java.Lang.Object GetItem (int position)
		{
			// Rows are read by position straight from mListData, so no item object is returned
			// here.
			return null;
		}

		public override long GetItemId (int position)
		{
			return position;
		}
			
		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			if (mListData [position] is NativeAd) {
				NativeAdViewAttributes nativeAdViewAttributes = new NativeAdViewAttributes ();
				nativeAdViewAttributes.SetBackgroundColor (Android.Graphics.Color.ParseColor("#F6F8FB"));
				nativeAdViewAttributes.SetTitleTextColor (Android.Graphics.Color.ParseColor("#1A253C"));
				nativeAdViewAttributes.SetButtonTextColor (Android.Graphics.Color.ParseColor("#FFFFFF"));
				nativeAdViewAttributes.SetButtonColor (Android.Graphics.Color.ParseColor("#435F9C"));

				Xamarin.Facebook.Ads.NativeAd nativeAd = (Xamarin.Facebook.Ads.NativeAd) mListData [position];
				// The ad view is rendered again on every call, using the 120-height template and
				// fixed colours.
				View adView = NativeAdView.Render (mActivity, nativeAd, NativeAdView.Type.Height120, nativeAdViewAttributes);
				AdViewHolder nativeAdHolder;
				// A recycled row is reused only if its tag marks it as an ad row. The container is
				// emptied before the new ad view is added, so a reused row never shows two ads.
				if (convertView != null && convertView.Tag is AdViewHolder ) {
					nativeAdHolder =  (AdViewHolder) convertView.Tag;
				} else {
					convertView = mActivity.LayoutInflater.Inflate (Resource.Layout.native_ad_row, parent, false);
					nativeAdHolder = new AdViewHolder ();
					convertView.Tag = nativeAdHolder;

				}

				LinearLayout adContainer = convertView.FindViewById<LinearLayout> (Resource.Id.fbAdContainer);
				adContainer.RemoveAllViews ();
				adContainer.AddView (adView);
			} else {
				InstagramViewHolder holder;
				// Rows recycled from the ad type fail the tag check and are inflated again, so the
				// holder always matches this layout.
				if (convertView == null || !(convertView.Tag is InstagramViewHolder)) {
					convertView = mActivity.LayoutInflater.Inflate (Resource.Layout.instagram_list_row, parent, false);
					holder = new InstagramViewHolder ();
					holder.title = convertView.FindViewById<TextView> (Resource.Id.userName);
					holder.time = convertView.FindViewById<TextView> (Resource.Id.time);
					holder.description = convertView.FindViewById<TextView> (Resource.Id.description);
					holder.avatar = convertView.FindViewById<ImageView> (Resource.Id.avatar);
					holder.image = convertView.FindViewById<ImageView> (Resource.Id.postImage);

					convertView.Tag = holder;
				} else {
					holder = (InstagramViewHolder)convertView.Tag;
				}
				Instagram instagram = (Instagram)mListData [position];

				holder.bind (instagram, mActivity, imageWidth);
			}
			return convertView;
		}
	}
}
