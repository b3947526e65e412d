/*
 * Shows a tweet feed in a pull-to-refresh list backed by the static list
 * TabGroupActivity.twitters, which the detail screen and later instances of this activity also
 * read. LoadData replaces the list from the feed service, and LoadMore appends an older page once
 * the scroll handler sees the last row fully on screen. After either load, list positions are
 * reserved for Facebook native ads and one ad is requested per position. OnAdLoaded later inserts
 * each ad at the oldest reserved position. Featured tweets are inserted at a fixed spacing, and
 * their ids are kept out of the paging cursor, so the list mixes Tweet and NativeAd objects.
 */
using System;
using System.Collections;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Parse;
using HockeyApp.Android;
using LorveTec.Core;
using Xamarin.Facebook.Ads;
using Android.Content.PM;
using Android.Util;

namespace com.lorvetec.app
{
	[Activity(Label = "TwitterActivity", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
	public class TwitterActivity : Activity, IAdListener
	{
		/// <summary>
		/// Serialises the scroll handler's updates to the saved scroll position and the loading
		/// flag.
		/// </summary>
		private readonly Object Lock = new Object ();

		private int visibleThreshold = 1;
		private TwitterGroupActivity parent;

		private ListView listView;
		private TwitterAdapter adapter;

		private String filter;
		private bool isLoading = false;
		/// <summary>
		/// Static, so the value is shared by every instance: ads are requested in OnCreate only for
		/// the first one, and currentPosition and top carry the scroll position that OnResume
		/// restores.
		/// </summary>
		private static bool isAdDisplayed = false;
		private static int currentPosition = 0;
		private static int top = 0;

		bool subscribeAdded = false;
		/// <summary>
		/// Cursor of the last LoadMore request; a repeated cursor makes LoadMore return without
		/// fetching, and LoadData resets it to null.
		/// </summary>
		private String loadedBeforeId;

		private int preLast;

		NativeAd nativeAd;
		/// <summary>
		/// Queue of list positions reserved for ads still loading, filled by createAndLoadNativeAds
		/// and consumed front-first by OnAdLoaded.
		/// </summary>
		private List<int> adIndexes = new List<int>();
		/// <summary>
		/// Next position to reserve; it advances by Ad_Separation_FB_NATIVE_ADS per reservation and
		/// is reset by LoadData.
		/// </summary>
		private int adIndex;

		/// <summary>
		/// Loaded ads take reserved positions in reservation order, not per request, and each
		/// insert shifts later items down one place. Any exception, such as from an empty queue,
		/// drops the ad without inserting it.
		/// </summary>
		public void OnAdLoaded(IAd ad)
		{
			if(!TabGroupActivity.IsPurchaseValid()){
				try{
					((NativeAd) ad).SetAdListener (this);
					int position = adIndexes[0];
					adIndexes.RemoveAt (0);

					TabGroupActivity.twitters.Insert (position, ad);
					adapter.NotifyDataSetChanged ();
				}catch(Exception e) {
				}
			}
		}

		public void OnError(IAd iAd, AdError adError)
		{
		}

		public void OnAdClicked(IAd iAd)
		{
		}

		protected override async void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			adIndex = Constants.Initial_Ad_Display_Position_FBAds;

			SetContentView(Resource.Layout.twitter);
			parent = (TwitterGroupActivity)this.Parent;

			filter = TabGroupActivity.FILTER;

			if (TabGroupActivity.twitters == null)
			{
				TabGroupActivity.twitters = new ArrayList();
			}

			listView = FindViewById<ListView>(Resource.Id.list);

			// Adding a footer before the adapter is set and then removing it makes the list wrap
			// the adapter for footers. LoadMore can then add the subscribe footer later, which
			// older Android versions do not allow once an adapter is set.
			View loadMoreView = LayoutInflater.Inflate(Resource.Layout.item_more, listView, false);
			listView.AddFooterView(loadMoreView);

			adapter = new TwitterAdapter(this, TabGroupActivity.twitters);
			listView.Adapter = adapter;
			listView.RemoveFooterView(loadMoreView);

			listView.ItemClick += async (sender, e) =>
			{
				var position = e.Position;
				// Positions past the end of the data are footers, so the else branch handles the
				// subscribe footer; ad rows ignore taps.
				if (position < TabGroupActivity.twitters.Count && TabGroupActivity.twitters[position] is NativeAd) return;
				if (position < TabGroupActivity.twitters.Count)
				{
					LorveTec.Core.Tweet tweet = (LorveTec.Core.Tweet)TabGroupActivity.twitters[position];

					String link = String.Format("https://mobile.twitter.com/{0}/status/{1}?screen_name={2}", tweet.screen_name, tweet.identifier, tweet.screen_name);
					String title = tweet.name;
					Intent myIntent = new Intent(this, typeof(TwitterDetailActivity));
					myIntent.PutExtra("link", link);
					myIntent.PutExtra("title", title);
					myIntent.PutExtra("index", position);
					// The analytics call is awaited before navigation, so the detail screen opens
					// only after it completes.
					await DRALARIAAnalytics.Instance.DetailTimeline (this, title, tweet.socialobject_id, link, tweet.identifier);
					parent.StartChildActivity("third", myIntent);
				}
				else
				{
					Intent myIntent = new Intent(this, typeof(SubscribeActivity));
					// Started through the tab group so that the result arrives there under
					// ACTIVITY_SUBSCRIBE.
					this.parent.parent.StartActivityForResult(myIntent, TabGroupActivity.ACTIVITY_SUBSCRIBE);
				}
			};

			((PullToRefresharp.Android.Views.IPullToRefresharpView)listView).RefreshActivated += (object sender, System.EventArgs e) =>
			{
				LoadData();
			};

			listView.Scroll += (object sender, AbsListView.ScrollEventArgs e) =>
			{
				lock (Lock)
				{
					currentPosition = e.FirstVisibleItem;

					View c = listView.GetChildAt(0);
					top = (c == null) ? 0 : c.Top;

					visibleThreshold = e.VisibleItemCount;
					// Example: first visible 10, 5 visible, 15 total gives 15 >= 15. A page is
					// then loaded only if the last child's bottom is within the list height,
					// meaning the last row is fully shown. Any scroll that misses this test clears
					// isLoading.
					int lastInScreen = e.FirstVisibleItem + visibleThreshold;

					if (lastInScreen >= e.TotalItemCount && !isLoading
						&& listView.GetChildAt(listView.ChildCount - 1) != null && listView.GetChildAt(listView.ChildCount - 1).Bottom <= listView.Height)
					{
						if(this.preLast != lastInScreen) {
							isLoading = true;
							LoadMore();
						}
					}
					else
					{
						isLoading = false;
					}
				}
			};

			if (TabGroupActivity.twitters.Count == 0)
			{
				LoadData();
			}

			if (filter != TabGroupActivity.FILTER)
			{
				LoadData();
			}

			// Later instances rely on LoadData and LoadMore to request ads for their rows.
			if (!isAdDisplayed)
			{
				createAndLoadNativeAds();
				isAdDisplayed = true;
			}

			// Featured tweets are fetched on each creation; createAndLoadFeatured skips any
			// already in the shared list.
			if (Constants.DISPLAY_FEATURED_CONTENT)
			{
				var featuredTweets = await Services.FetchTwiterFeatured(Constants.FEED_URL, Constants.FEED_API_KEY, Utils.GetUserAgent(this),
				Constants.FEED_SUBJECT, Constants.FEATURED_CONTENT_API_CALL);
				createAndLoadFeatured(featuredTweets);
				adapter.NotifyDataSetChanged();
			}
		}

		protected override async void OnResume()
		{
			base.OnResume();
			await DRALARIAAnalytics.Instance.TimelineVisited(this, "Twitter");

			// A changed filter reloads from the top; otherwise the position saved by the scroll
			// handler is restored.
			if (TabGroupActivity.FILTER != null && !TabGroupActivity.FILTER.Equals(this.filter))
			{ 
				filter = TabGroupActivity.FILTER;
				LoadData();
			}
			else
			{
				listView.SetSelectionFromTop(TwitterActivity.currentPosition, TwitterActivity.top);
			}
		}

		private async void LoadData()
		{
			if (Utils.IsInternetConnected(this))
			{
				TabGroupActivity.ShowProgressDialog();
				// Example: with the home menu on and a favourite team "New York", the group
				// becomes FEED_SUBJECT + "-new-york".
				string subjectGroup = TabGroupActivity.GROUP==null ? Constants.STARTUP_API_CALL : TabGroupActivity.GROUP;
				if (Constants.ENABLE_HOME_MENU && Utils.GetFavoriteTeamName()!=null) {
					subjectGroup= Constants.FEED_SUBJECT+"-"+Utils.GetFavoriteTeamName().Replace(" ", "-").ToLower();
				}
				List<LorveTec.Core.Tweet> tweets = await Services.FetchTwiter(Constants.FEED_URL, Constants.FEED_API_KEY, Utils.GetUserAgent(this),
				Constants.FEED_SUBJECT, subjectGroup, TabGroupActivity.FILTER, null, true);

				// The list is replaced and all ad bookkeeping is reset, so ad reservations restart
				// at the initial position for the new data.
				TabGroupActivity.twitters.Clear();
				TabGroupActivity.twitters.AddRange(tweets);
				this.loadedBeforeId = null;
				this.adIndex = Constants.Initial_Ad_Display_Position_FBAds;
				this.adIndexes.Clear();

				createAndLoadNativeAds();

				if (Constants.DISPLAY_FEATURED_CONTENT)
				{
					var featuredTweets = await Services.FetchTwiterFeatured(Constants.FEED_URL, Constants.FEED_API_KEY, Utils.GetUserAgent(this),
					Constants.FEED_SUBJECT, Constants.FEATURED_CONTENT_API_CALL);
					createAndLoadFeatured(featuredTweets);
				}

				adapter.NotifyDataSetChanged();
				((PullToRefresharp.Android.Views.IPullToRefresharpView)listView).OnRefreshCompleted();
				TabGroupActivity.CloseProgressDialog();
				isLoading = false;
				listView.SmoothScrollToPosition(0);
			}
			else
			{
				// When offline, nothing is fetched; closing the alert only ends the refresh
				// spinner and clears the loading flag.
				AlertDialog.Builder alert = new AlertDialog.Builder(TabGroupActivity.CONTEXT);
				alert.SetMessage(GetString(Resource.String.error_network));
				alert.SetPositiveButton("Close",(sender, e) =>
				{
					((PullToRefresharp.Android.Views.IPullToRefresharpView)listView).OnRefreshCompleted();
					isLoading = false;
				}).Create().Show();

			}
		}

		private async void LoadMore()
		{
			// Without unlimited access, paging stops: a subscribe footer is added once and no
			// further page is fetched.
			if (!TabGroupActivity.isUnlimited() && TabGroupActivity.twitters.Count > 0){
				if (!this.subscribeAdded) {
					this.subscribeAdded = true;
					View subscribeView = LayoutInflater.Inflate(Resource.Layout.item_subscribe, listView, false);
					subscribeView.FindViewById<Button>(Resource.Id.subscribeButton).Click += (object sender, EventArgs e) =>
					{
						Intent myIntent = new Intent(this, typeof(SubscribeActivity));
						this.StartActivity(myIntent);
					};
					listView.AddFooterView(subscribeView);
				}
				TabGroupActivity.CloseProgressDialog();
				return;
			}

			if (Utils.IsInternetConnected(this))
			{
				if (TabGroupActivity.twitters != null && TabGroupActivity.twitters.Count > 0)
				{
					// The cursor is the identifier of the last Tweet that is not featured, so ad
					// rows and inserted featured tweets never become the cursor.
					String beforeId = TabGroupActivity.twitters.OfType<LorveTec.Core.Tweet>().LastOrDefault(t => !featuredIds.Contains(t.identifier))?.identifier;

					// Returning on the same cursor avoids fetching the same page twice, as
					// repeated scroll events can request it again.
					if(beforeId == this.loadedBeforeId){
						return;
					}
					this.loadedBeforeId = beforeId;
					TabGroupActivity.ShowProgressDialog();
					string subjectGroup = TabGroupActivity.GROUP == null ? Constants.STARTUP_API_CALL : TabGroupActivity.GROUP;
					if (Constants.ENABLE_HOME_MENU && Utils.GetFavoriteTeamName()!=null) {
						subjectGroup= Constants.FEED_SUBJECT+"-"+Utils.GetFavoriteTeamName().Replace(" ", "-").ToLower();
					}
					List<LorveTec.Core.Tweet> tweets = await Services.FetchTwiter(Constants.FEED_URL, Constants.FEED_API_KEY, Utils.GetUserAgent(this),
					Constants.FEED_SUBJECT, subjectGroup, TabGroupActivity.FILTER, beforeId, false);
					TabGroupActivity.twitters.AddRange(tweets);

					// Reservations continue from adIndex, so only the newly appended rows get ad
					// positions.
					createAndLoadNativeAds();

					// We need to notifyDataSetChanged so can be shown in new rows
					adapter.NotifyDataSetChanged();
					TabGroupActivity.CloseProgressDialog();
					isLoading = false;
				}
			}
			else
			{
				AlertDialog.Builder alert = new AlertDialog.Builder(TabGroupActivity.CONTEXT);
				alert.SetMessage(GetString(Resource.String.error_network));
				alert.SetPositiveButton("Close",(sender, e) =>
				{
					isLoading = false;
				}).Create().Show();
			}
		}

		/// <summary>
		/// Reserves every position from adIndex below the list count, spaced by
		/// Ad_Separation_FB_NATIVE_ADS, and starts one ad load per position. Example: initial 3,
		/// separation 5 and 12 items reserve 3 and 8 and leave adIndex at 13. Nothing is reserved
		/// while a purchase is valid.
		/// </summary>
		private void createAndLoadNativeAds()
		{
			if(!TabGroupActivity.IsPurchaseValid() && TabGroupActivity.twitters != null ){
				while(this.adIndex < TabGroupActivity.twitters.Count ){
					this.adIndexes.Add (this.adIndex);

					nativeAd = new NativeAd(this, Constants.FB_PLACEMENT_ID);
					nativeAd.SetAdListener(this);
					nativeAd.LoadAd ();

					this.adIndex += Constants.Ad_Separation_FB_NATIVE_ADS;
				}
			}
		}

		/// <summary>
		/// Featured tweets are not pages of the feed, so load more never takes one as its cursor.
		/// </summary>
		private static HashSet<String> featuredIds = new HashSet<String>();

		/// <summary>
		/// Inserts unseen featured tweets starting at Initial_Ad_Display_Position_Featured and
		/// stepping by Ad_Separation_Featured, clamped to the list end. Example: start 2, step 4
		/// and 3 items put the first at 2; the next target of 6 exceeds the new count of 4, so it
		/// is appended. Ids are recorded even for skipped tweets, and the position only advances
		/// after an insert.
		/// </summary>
		private void createAndLoadFeatured(List<LorveTec.Core.Tweet> featuredTweets){
			int position = Constants.Initial_Ad_Display_Position_Featured;
			if (TabGroupActivity.twitters != null)
			{
				foreach(LorveTec.Core.Tweet tweet in featuredTweets){
					featuredIds.Add(tweet.identifier);
					// Already in the shared list, from the data load or an earlier instance.
					if(TabGroupActivity.twitters.OfType<LorveTec.Core.Tweet>().Any(t => t.identifier == tweet.identifier)){
						continue;
					}
					if(position > TabGroupActivity.twitters.Count){
						position = TabGroupActivity.twitters.Count;
					}
					TabGroupActivity.twitters.Insert(position, tweet);
					position = position + Constants.Ad_Separation_Featured;
				}
			}

		}


	}
}
