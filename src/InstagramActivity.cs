/*
 * Shows an Instagram feed in a pull-to-refresh list hosted by InstagramGroupActivity, with native
 * ads and featured posts mixed in. Items live in the shared TabGroupActivity.instagrams list,
 * which the adapter reads directly, so every change is followed by NotifyDataSetChanged. LoadData
 * replaces the list and resets the paging and ad-slot state. Scrolling to the end calls LoadMore,
 * which either pages with a cursor or, for limited users, adds a subscribe footer. Ads are
 * requested for computed slots and inserted as each one arrives.
 */
using System;
using System.Collections;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.OS;
using System.Threading;
using LorveTec.Core;
using PullToRefresharp.Android.Views;
using Android.Graphics;
using Android.Content.Res;
using Xamarin.Facebook.Ads;
using System.Collections.Generic;
using System.Linq;
using Android.Media;


namespace com.lorvetec.app
{
	[Activity (Label = "InstagramActivity", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]			
	public class InstagramActivity : Activity, IAdListener
	{
		private InstagramGroupActivity parent;
		private ListView listView;
		private InstagramAdapter adapter;
		private string filter;
		private int visibleThreshold = 1;
		private readonly object Lock = new object();
		private bool isLoading;
		private static bool isAdDisplayed = false;

		/// <summary>
		/// Static so that a recreated instance can restore the scroll position in OnResume.
		/// </summary>
		private static int currentPosition = 0;
		private static int top = 0;

		private bool subscribeAdded = false;
		/// <summary>
		/// Cursor of the last page request; LoadMore skips any request whose cursor equals it, and
		/// LoadData resets it to null.
		/// </summary>
		private string loadedBeforeId = null;

		/// <summary>
		/// Value of lastInScreen at the last load-more trigger, so the same end position does not
		/// trigger twice.
		/// </summary>
		private int preLast;

		private Xamarin.Facebook.Ads.NativeAd nativeAd;

		public void OnAdLoaded(IAd ad)
		{
			// Users with a valid purchase never get ads inserted, even when a request completes.
			if (!TabGroupActivity.IsPurchaseValid ()) {
				try {
					((NativeAd)ad).SetAdListener(this);
					// Slots are taken in queue order whichever ad finished first, and each insert
					// shifts every later item down by one. If the queue is empty, for example
					// after LoadData cleared it, the exception is caught and the ad is not shown.
					int index = adIndexes [0];
					adIndexes.RemoveAt (0);
					TabGroupActivity.instagrams.Insert (index, ad);
					adapter.NotifyDataSetChanged ();
				} catch (Exception e1) {
					
				}
			}
		}

		public void OnError(IAd iAd, AdError adError)
		{
			
		}

		public void OnAdClicked(IAd iAd)
		{

		}
		protected override async void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.instagram_activity);

			parent =  (InstagramGroupActivity)Parent;
			filter = TabGroupActivity.FILTER;

			if (TabGroupActivity.instagrams == null) {
				TabGroupActivity.instagrams = new ArrayList ();
			}
			listView = FindViewById<ListView> (Resource.Id.listView);

			// A footer added before the adapter is set makes ListView wrap the adapter, which
			// older Android versions need before LoadMore can add the subscribe footer later; this
			// placeholder is removed straight away.
			var footerView = (ViewGroup)LayoutInflater.Inflate (Resource.Layout.load_more_row, listView, false);
			listView.AddFooterView (footerView); 

			adapter = new InstagramAdapter (this, TabGroupActivity.instagrams);
				
			listView.Adapter = adapter;

			listView.RemoveFooterView (footerView);

			listView.ItemClick += async (object sender, AdapterView.ItemClickEventArgs e) => 
			{
				int position = e.Position;
				if (position < TabGroupActivity.instagrams.Count && TabGroupActivity.instagrams[position] is NativeAd) {
					return;
				}
				if (position < TabGroupActivity.instagrams.Count) {
					LorveTec.Core.Instagram instagram = (LorveTec.Core.Instagram) TabGroupActivity.instagrams[position];
					Intent myIntent = new Intent (this, typeof (InstagramDetailActivity));
					myIntent.PutExtra ("link", instagram.link);
					myIntent.PutExtra ("title", instagram.name);
					myIntent.PutExtra ("index", position);

					await DRALARIAAnalytics.Instance.DetailTimeline (this, instagram.name, instagram.socialobject_id, instagram.link, instagram.id);


					parent.StartChildActivity ("third", myIntent);	
				} else {
					// Positions at or beyond the item count belong to the footer row; it opens the
					// subscription screen through the tab host so the result comes back there.
					Intent myIntent = new Intent (this, typeof (SubscribeActivity));
					parent.parent.StartActivityForResult (myIntent, TabGroupActivity.ACTIVITY_SUBSCRIBE);
				}
			};

			((IPullToRefresharpView)listView).RefreshActivated += delegate {
				LoadData ();
			};

			listView.Scroll += (object sender, AbsListView.ScrollEventArgs e) => {
				lock (Lock) {

					currentPosition = e.FirstVisibleItem;
					View v = listView.GetChildAt(0);
					top = (v == null) ? 0 : v.Top;

					//-- Load more logic --//
					visibleThreshold = e.VisibleItemCount;
					// Example: first visible 8 with 4 visible rows and 12 in total gives 12, which
					// reaches the end; the last child's bottom must also lie within the list
					// height.
					int lastInScreen = e.FirstVisibleItem + visibleThreshold;

					if (lastInScreen >= e.TotalItemCount && !isLoading && listView.GetChildAt(listView.ChildCount - 1) != null && listView.GetChildAt(listView.ChildCount - 1).Bottom <= listView.Height) {
						if (preLast != lastInScreen) { //to avoid multiple calls for last item
							preLast = lastInScreen;
							isLoading = true;
							LoadMore ();	
						}
					} else {
						// Moving away from the end clears isLoading so that a later arrival can
						// load again.
						isLoading = false;
					}
				}
			};

			if (TabGroupActivity.instagrams.Count == 0) {
				LoadData ();
			}
			if (filter != TabGroupActivity.FILTER) {
				LoadData ();
			}
		
			// The static flag means only the first instance in the process requests ads here;
			// later instances get ads through LoadData and LoadMore.
			if (!isAdDisplayed) {
				createAndLoadNativeAds ();
				isAdDisplayed = true;
			}

			if (Constants.DISPLAY_FEATURED_CONTENT) {
				var featuredInstagrams = await Services.FetchInstagramFeatured (Constants.FEED_URL, Constants.FEED_API_KEY, Utils.GetUserAgent(this), Constants.FEED_SUBJECT, Constants.FEATURED_CONTENT_API_CALL);
				createAndLoadFeatured (featuredInstagrams);
				adapter.NotifyDataSetChanged ();
			}
		}

		protected override async void OnResume()
		{
			base.OnResume ();

			await DRALARIAAnalytics.Instance.TimelineVisited(this, "Instagram");

			if (TabGroupActivity.FILTER != null && !TabGroupActivity.FILTER.Equals(filter)) {
				filter = TabGroupActivity.FILTER;
				LoadData();	
			} else {
				listView.SetSelectionFromTop (currentPosition, top);
			}
		}

		private async void LoadData ()	
		{
			if (Utils.IsInternetConnected (this)) {

				TabGroupActivity.ShowProgressDialog ();

				string subjectGroup = TabGroupActivity.GROUP == null ? Constants.STARTUP_API_CALL : TabGroupActivity.GROUP;
				var instagramFetched = await Services.FetchInstagram (Constants.FEED_URL, Constants.FEED_API_KEY, Utils.GetUserAgent(this), Constants.FEED_SUBJECT, subjectGroup, TabGroupActivity.FILTER);
				isLoading = false;
				TabGroupActivity.instagrams.Clear ();
				TabGroupActivity.instagrams.AddRange (instagramFetched);
				loadedBeforeId = null;
				preLast = 0;
				// The slot counter and its queue restart because the list is rebuilt from scratch.
				adIndex = Constants.Initial_Ad_Display_Position_FBAds;
				adIndexes.Clear ();

				createAndLoadNativeAds ();

				if (Constants.DISPLAY_FEATURED_CONTENT) {
					var featuredInstagrams = await Services.FetchInstagramFeatured (Constants.FEED_URL, Constants.FEED_API_KEY, Utils.GetUserAgent(this), Constants.FEED_SUBJECT, Constants.FEATURED_CONTENT_API_CALL);
					createAndLoadFeatured (featuredInstagrams);
				}

				adapter.NotifyDataSetChanged ();

				((IPullToRefresharpView)listView).OnRefreshCompleted ();

				TabGroupActivity.CloseProgressDialog ();

				listView.SmoothScrollToPosition (0);	
			} else {
				AlertDialog.Builder alert = new AlertDialog.Builder(TabGroupActivity.CONTEXT);
				alert.SetMessage (this.GetString (Resource.String.not_connected));
				alert.SetPositiveButton ("Close", (senderAlert, args) => {
					((IPullToRefresharpView)listView).OnRefreshCompleted ();
					isLoading = false;

				}).Create ().Show ();
			}
		}

		private async void LoadMore ()	
		{
			// Users without unlimited access get no further pages, only a subscribe footer that is
			// added the first time the end is reached.
			if (!TabGroupActivity.isUnlimited () && TabGroupActivity.instagrams.Count > 0) {

				if (!subscribeAdded) {
					subscribeAdded = true;
					var footerView = (ViewGroup)LayoutInflater.Inflate (Resource.Layout.subscribe_footer_row, listView, false);
					footerView.FindViewById <Button> (Resource.Id.btnSubscribe).Click += delegate {
						Intent myIntent = new Intent (this, typeof (SubscribeActivity));
						this.StartActivity (myIntent);
					};
					listView.AddFooterView (footerView);
				}

				TabGroupActivity.CloseProgressDialog ();
			} else {

				if (Utils.IsInternetConnected (this)) {

					if (TabGroupActivity.instagrams != null && TabGroupActivity.instagrams.Count > 0) {
						// OfType skips ads and featuredIds skips featured posts, so the cursor is
						// a fetched feed post; if there is none the cursor is null, which equals
						// the reset value and stops the request.
						string beforeId = TabGroupActivity.instagrams.OfType<LorveTec.Core.Instagram> ().LastOrDefault (i => !featuredIds.Contains (i.id))?.id;
						if (beforeId == loadedBeforeId) {
							return;	
						}
						loadedBeforeId = beforeId;

						TabGroupActivity.ShowProgressDialog ();

						string subjectGroup = TabGroupActivity.GROUP == null ? Constants.STARTUP_API_CALL : TabGroupActivity.GROUP;
						var instagramFetched = await Services.FetchInstagram (Constants.FEED_URL, Constants.FEED_API_KEY, Utils.GetUserAgent(this), Constants.FEED_SUBJECT, subjectGroup, TabGroupActivity.FILTER, beforeId, false);
						TabGroupActivity.instagrams.AddRange (instagramFetched);

						createAndLoadNativeAds ();

						adapter.NotifyDataSetChanged ();

						TabGroupActivity.CloseProgressDialog ();
					}
				} else {
					AlertDialog.Builder alert = new AlertDialog.Builder(TabGroupActivity.CONTEXT);
					alert.SetMessage (this.GetString (Resource.String.not_connected));
					alert.SetPositiveButton ("Close", (senderAlert, args) => {
						isLoading = false;
					}).Create ().Show ();
				}
			}
		}

		int adIndex = Constants.Initial_Ad_Display_Position_FBAds;

		List<int> adIndexes = new List<int> ();

		void createAndLoadNativeAds() {
			if (!TabGroupActivity.IsPurchaseValid () && TabGroupActivity.instagrams != null) {
				// adIndex persists between calls, so each call queues only slots past those
				// already queued. For example, with a start of 3, a separation of 5 and 12 items,
				// slots 3 and 8 are queued and adIndex ends at 13; once a page brings the count to
				// 22, the next call queues 13 and 18. The separation must be positive for the loop
				// to end.
				while (adIndex < TabGroupActivity.instagrams.Count) {
					adIndexes.Add (adIndex);
					nativeAd = new Xamarin.Facebook.Ads.NativeAd(this, Constants.FB_PLACEMENT_ID);
					nativeAd.SetAdListener(this);
					nativeAd.LoadAd();

					adIndex += Constants.Ad_Separation_FB_NATIVE_ADS;
				}
			} 
		}

		/// <summary>
		/// Featured posts are not pages of the feed, so load more never takes one as its cursor.
		/// </summary>
		private static HashSet<string> featuredIds = new HashSet<string> ();

		void createAndLoadFeatured(List<LorveTec.Core.Instagram> featuredInstagrams) {
			// This local counter hides the ad slot field and restarts at every call.
			int adIndex = Constants.Initial_Ad_Display_Position_Featured;
			if (TabGroupActivity.instagrams != null) {
				foreach (LorveTec.Core.Instagram featuredInstagram in featuredInstagrams) {
					featuredIds.Add (featuredInstagram.id);
					// Already in the shared list, from the data load or an earlier instance.
					if (TabGroupActivity.instagrams.OfType<LorveTec.Core.Instagram> ().Any (i => i.id == featuredInstagram.id)) {
						continue;
					}
					// Slots past the end become appends: with 3 items, a start of 2 and a
					// separation of 4, posts land at 2, then 4 (the count is now 4), then 5.
					if (adIndex > TabGroupActivity.instagrams.Count) {
						adIndex = TabGroupActivity.instagrams.Count;
					}
					TabGroupActivity.instagrams.Insert (adIndex, featuredInstagram);
					adIndex += Constants.Ad_Separation_Featured;
				}
			}
		}
	 }
}
