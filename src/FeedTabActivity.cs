/*
 * Runs a tab's post list. On create it loads the newest items, unless the shared cache already
 * holds them for the current filter. Pull to refresh reloads the list, and scrolling to the bottom
 * pages older items using the last item's id. While no purchase is valid, it queues native ad
 * slots every few items and inserts each loaded ad into the same list the adapter shows, so tap
 * handling must check for ad entries. Subclasses supply the list, adapter, fetch call and item
 * description.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using PullToRefresharp.Android.Views;
using Xamarin.Facebook.Ads;

namespace com.lorvetec.app
{
    /// <summary>
    /// The list of a tab whose items the Home tab loads (Facebook posts, videos), built as
    /// InstagramActivity: pull to refresh reloads, scrolling to the end loads older items, and a
    /// tapped item opens in a web page. Each tab says which list it shows and how its items read.
    /// </summary>
    public abstract class FeedTabActivity : Activity, IAdListener
    {
        private ListView listView;
        private BaseAdapter adapter;
        private string filter;
        /// <summary>
        /// Serializes the scroll handler's reads and writes of the paging fields.
        /// </summary>
        private readonly object Lock = new object();
        /// <summary>
        /// True from a page request until the list is scrolled away from the end or the
        /// no-connection alert closes; it blocks repeated requests meanwhile.
        /// </summary>
        private bool isLoading;
        /// <summary>
        /// Ensures the subscribe footer is added at most once per instance.
        /// </summary>
        private bool subscribeAdded = false;
        /// <summary>
        /// The before id of the last page requested, so the same page is not requested twice;
        /// cleared on reload.
        /// </summary>
        private string loadedBeforeId = null;
        /// <summary>
        /// The value of lastInScreen when the last page was started. A new page starts only when
        /// that count changes.
        /// </summary>
        private int preLast;

        private NativeAd nativeAd;
        /// <summary>
        /// The next list index to receive an ad. It grows by Ad_Separation_FB_NATIVE_ADS with each
        /// slot queued.
        /// </summary>
        private int adIndex = Constants.Initial_Ad_Display_Position_FBAds;
        /// <summary>
        /// Slots waiting for an ad, in queue order. OnAdLoaded gives the first slot to whichever ad
        /// arrives.
        /// </summary>
        private List<int> adIndexes = new List<int>();

        /// <summary>The list shown, one of TabGroupActivity's feed caches.</summary>
        protected abstract ArrayList Items { get; set; }

        protected abstract BaseAdapter CreateAdapter();

        protected abstract string TimelineName { get; }

        /// <summary>The tab's scroll position (first row, its top), kept across new instances.</summary>
        protected abstract int[] Position { get; }

        /// <summary>The items of the tab's group before the given one (null: the newest).</summary>
        protected abstract System.Threading.Tasks.Task<ICollection> Fetch(string group, string before, bool refresh);

        /// <summary>An item's title, source id, link and id.</summary>
        protected abstract string[] Describe(object item);

        /// <summary>
        /// A loaded ad is placed only for users without a valid purchase. For example, with slots
        /// [3, 11], the first ad to load goes to index 3 and shifts later items down by one. Any
        /// exception, such as an empty queue or an index past the end of the list, is swallowed and
        /// the ad is dropped.
        /// </summary>
        public void OnAdLoaded(IAd ad)
        {
            if (!TabGroupActivity.IsPurchaseValid())
            {
                try
                {
                    ((NativeAd)ad).SetAdListener(this);
                    int index = adIndexes[0];
                    adIndexes.RemoveAt(0);
                    Items.Insert(index, ad);
                    adapter.NotifyDataSetChanged();
                }
                catch (Exception)
                {
                }
            }
        }

        public void OnError(IAd iAd, AdError adError)
        {
        }

        public void OnAdClicked(IAd iAd)
        {
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.instagram_activity);

            // Remembers the filter this list was loaded for, so OnResume can tell when the shared
            // filter changes.
            filter = TabGroupActivity.FILTER;

            // The list must exist before CreateAdapter runs, because CreateAdapter hands it to the
            // adapter.
            if (Items == null)
            {
                Items = new ArrayList();
            }
            listView = FindViewById<ListView>(Resource.Id.listView);
            adapter = CreateAdapter();
            listView.Adapter = adapter;

            listView.ItemClick += async (object sender, AdapterView.ItemClickEventArgs e) =>
            {
                int position = e.Position;
                // Taps on ad rows do nothing.
                if (position < Items.Count && Items[position] is NativeAd)
                {
                    return;
                }
                // A position past the items is the subscribe footer that LoadMore adds. It opens
                // SubscribeActivity through the grandparent, so the result comes back under
                // ACTIVITY_SUBSCRIBE.
                if (position < Items.Count)
                {
                    string[] item = Describe(Items[position]);
                    // The analytics call is awaited before the page opens.
                    await DRALARIAAnalytics.Instance.DetailTimeline(this, item[0], item[1], item[2], item[3]);

                    Intent intent = new Intent(this, typeof(WebViewActivity));
                    intent.PutExtra("title", item[0]);
                    intent.PutExtra("link", item[2]);
                    StartActivity(intent);
                }
                else
                {
                    Intent intent = new Intent(this, typeof(SubscribeActivity));
                    Parent.Parent.StartActivityForResult(intent, TabGroupActivity.ACTIVITY_SUBSCRIBE);
                }
            };

            ((IPullToRefresharpView)listView).RefreshActivated += delegate
            {
                LoadData();
            };

            listView.Scroll += (object sender, AbsListView.ScrollEventArgs e) =>
            {
                lock (Lock)
                {
                    // Saved into the subclass's static Position so OnResume and later instances
                    // can restore the scroll.
                    Position[0] = e.FirstVisibleItem;
                    View v = listView.GetChildAt(0);
                    Position[1] = (v == null) ? 0 : v.Top;

                    int lastInScreen = e.FirstVisibleItem + e.VisibleItemCount;
                    // Paging starts only when the last row is visible, its bottom fits inside the
                    // list, and no load is running. For example, first visible 10, 6 visible and
                    // 16 total give lastInScreen 16, which is the end.
                    if (lastInScreen >= e.TotalItemCount && !isLoading && listView.GetChildAt(listView.ChildCount - 1) != null && listView.GetChildAt(listView.ChildCount - 1).Bottom <= listView.Height)
                    {
                        if (preLast != lastInScreen)
                        {
                            preLast = lastInScreen;
                            isLoading = true;
                            LoadMore();
                        }
                    }
                    else
                    {
                        // Any scroll that is not at the end clears isLoading; a finished page
                        // leaves it set until then.
                        isLoading = false;
                    }
                }
            };

            // Cached items for the same filter are reused, and only their ad slots are requested
            // again.
            if (Items.Count == 0 || filter != TabGroupActivity.FILTER)
            {
                LoadData();
            }
            else
            {
                createAndLoadNativeAds();
            }
        }

        protected override async void OnResume()
        {
            base.OnResume();

            await DRALARIAAnalytics.Instance.TimelineVisited(this, TimelineName);

            // A changed, non-null filter reloads the list; otherwise the saved scroll position is
            // restored.
            if (TabGroupActivity.FILTER != null && !TabGroupActivity.FILTER.Equals(filter))
            {
                filter = TabGroupActivity.FILTER;
                LoadData();
            }
            else
            {
                listView.SetSelectionFromTop(Position[0], Position[1]);
            }
        }

        /// <summary>
        /// The group the Home tab loaded this list with: the favourite team's when the home menu
        /// is on, else the chosen group or the startup call.
        /// </summary>
        protected static string GetGroup()
        {
            // Without a chosen group, the startup call is used.
            string group = TabGroupActivity.GROUP == null ? Constants.STARTUP_API_CALL : TabGroupActivity.GROUP;
            if (Constants.ENABLE_HOME_MENU && Utils.GetFavoriteTeamName() != null)
            {
                // With the home menu on and a favourite team named "Blue Stars", the group is the
                // feed subject followed by "-blue-stars".
                group = Constants.FEED_SUBJECT + "-" + Utils.GetFavoriteTeamName().Replace(" ", "-").ToLower();
            }
            return group;
        }

        private async void LoadData()
        {
            if (Utils.IsInternetConnected(this))
            {
                TabGroupActivity.ShowProgressDialog();

                // Reloads always skip the cache and start from the newest items.
                ICollection items = await Fetch(GetGroup(), null, true);
                isLoading = false;
                // The list is emptied and refilled in place, because the adapter holds this same
                // object.
                Items.Clear();
                Items.AddRange(items);
                // Paging and ad state restart with the new list.
                loadedBeforeId = null;
                preLast = 0;

                adIndex = Constants.Initial_Ad_Display_Position_FBAds;
                adIndexes.Clear();
                // Slots are queued only after the items are in, because a slot needs an index
                // below the item count.
                createAndLoadNativeAds();

                adapter.NotifyDataSetChanged();
                ((IPullToRefresharpView)listView).OnRefreshCompleted();
                TabGroupActivity.CloseProgressDialog();
                listView.SmoothScrollToPosition(0);
            }
            else
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(TabGroupActivity.CONTEXT);
                alert.SetMessage(GetString(Resource.String.not_connected));
                // Closing the alert ends the pull-to-refresh spinner and lets paging try again.
                alert.SetPositiveButton("Close", (senderAlert, args) =>
                {
                    ((IPullToRefresharpView)listView).OnRefreshCompleted();
                    isLoading = false;
                }).Create().Show();
            }
        }

        private async void LoadMore()
        {
            // Without an unlimited plan no older items are loaded; the subscribe footer is shown
            // once instead.
            if (!TabGroupActivity.isUnlimited() && Items.Count > 0)
            {
                if (!subscribeAdded)
                {
                    subscribeAdded = true;
                    var footerView = (ViewGroup)LayoutInflater.Inflate(Resource.Layout.subscribe_footer_row, listView, false);
                    footerView.FindViewById<Button>(Resource.Id.btnSubscribe).Click += delegate
                    {
                        StartActivity(new Intent(this, typeof(SubscribeActivity)));
                    };
                    listView.AddFooterView(footerView);
                }
                TabGroupActivity.CloseProgressDialog();
            }
            else if (Utils.IsInternetConnected(this))
            {
                if (Items.Count > 0)
                {
                    // Index 3 of Describe is the item id, sent as the before value.
                    string beforeId = Describe(Items[Items.Count - 1])[3];
                    // The same last id means that page was already requested, so nothing is sent.
                    if (beforeId == loadedBeforeId)
                    {
                        return;
                    }
                    loadedBeforeId = beforeId;

                    TabGroupActivity.ShowProgressDialog();
                    // Not forced, so an answer already cached for this request is reused.
                    Items.AddRange(await Fetch(GetGroup(), beforeId, false));

                    // Continues slots from where the last call stopped. For example, 20 items
                    // queued 3, 11 and 19 and left adIndex at 27; 40 items then add 27 and 35.
                    createAndLoadNativeAds();

                    adapter.NotifyDataSetChanged();
                    TabGroupActivity.CloseProgressDialog();
                }
            }
            else
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(TabGroupActivity.CONTEXT);
                alert.SetMessage(GetString(Resource.String.not_connected));
                alert.SetPositiveButton("Close", (senderAlert, args) =>
                {
                    isLoading = false;
                }).Create().Show();
            }
        }

        private void createAndLoadNativeAds()
        {
            // Users with a valid purchase get no ads.
            if (!TabGroupActivity.IsPurchaseValid() && Items != null)
            {
                while (adIndex < Items.Count)
                {
                    adIndexes.Add(adIndex);
                    // Only the latest ad request stays in nativeAd, and each request reports back
                    // to this activity.
                    nativeAd = new NativeAd(this, Constants.FB_PLACEMENT_ID);
                    nativeAd.SetAdListener(this);
                    nativeAd.LoadAd();

                    adIndex += Constants.Ad_Separation_FB_NATIVE_ADS;
                }
            }
        }
    }
}
