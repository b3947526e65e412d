/*
 * Shows a news feed bound to the shared static list TabGroupActivity.news. Pages of 20 come from
 * Services.FetchNews, and items that Utils.IsNewsHome accepts are left out of that list. For users
 * without a valid purchase, native ads are inserted at spaced positions. LoadData replaces the
 * list on first show, on pull-to-refresh and on a filter change. LoadMore appends older items when
 * scrolling reaches the bottom, or shows a subscribe footer instead for users who are not
 * unlimited. createAndLoadNativeAds queues target positions and requests one ad for each;
 * OnAdLoaded places each arriving ad at the oldest queued position.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using PullToRefresharp.Android.Views;
using LorveTec.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Facebook.Ads;
using Object = Java.Lang.Object;

namespace com.lorvetec.app
{
    [Activity(Label = "NewActivity", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class NewsActivity : Activity, IAdListener
    {
        ListView listView;
        
        HomeGroupActivity parent;
        NewsAdapter adapter;
        string filter;
        /// <summary>
        /// Overwritten on every scroll event with the number of visible rows.
        /// </summary>
        private int visibleThreshold = 1;
        private readonly object Lock = new object();
        /// <summary>
        /// True while a bottom-of-list load is pending; the scroll handler clears it whenever the
        /// list is not at its end.
        /// </summary>
        private bool isLoading;
        /// <summary>
        /// FIFO queue of list positions that still wait for an ad; each loaded ad takes the head,
        /// whichever request it came from.
        /// </summary>
        private readonly List<int> adIndexes = new List<int>();
        /// <summary>
        /// Next position to reserve for an ad. It moves forward by Ad_Separation_FB_NATIVE_ADS and
        /// is reset only by LoadData.
        /// </summary>
        private int adIndex = Constants.Initial_Ad_Display_Position_FBAds;
        private bool isSubscribeSuggestionDisplayed = false;
        /// <summary>
        /// Static, so ads are requested from OnCreate only for the first instance in the process,
        /// and the scroll position survives recreation for OnResume to restore.
        /// </summary>
        private static bool isAdDisplayed;
        private static int currentPosition;
        private static int top;
        private bool subscribeAdded;
        /// <summary>
        /// The before-id of the last page requested; asking again with the same id is skipped.
        /// </summary>
        private string loadedBeforeId;
        /// <summary>
        /// The last-visible index at which a load was triggered, so staying at the same bottom
        /// position triggers only once.
        /// </summary>
        private int preLast;
        /// <summary>
        /// Counts consecutive pages in which every item was filtered out; more pages are chained
        /// while the count is still 10 or less.
        /// </summary>
        private int loadMoreCycleCount;
        private NativeAd nativeAd;
        
        public void OnAdLoaded(IAd ad)
        {
            if (!TabGroupActivity.IsPurchaseValid())
            {
                // Inserting at the queued position shifts later rows down. Any exception, such as
                // an empty queue or a position past the end, drops the ad.
                try
                {
                    ((NativeAd)ad).SetAdListener(this);
                    int i = adIndexes[0];
                    adIndexes.RemoveAt(0);
                    TabGroupActivity.news.Insert(i, ad);
                    adapter.NotifyDataSetChanged();
                }
                catch (System.Exception e)
                {

                }
            }
        }

        /// <summary>
        /// A failed request leaves its position queued, so the next ad that loads takes that
        /// position.
        /// </summary>
        public void OnError(IAd iAd, AdError adError)
        {
        }

        public void OnAdClicked(IAd iAd)
        {

        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.news_main);
            // This screen runs inside HomeGroupActivity, which opens child screens and gives
            // access to the tab host.
            parent = (HomeGroupActivity)Parent;
            filter = TabGroupActivity.FILTER;


            // The lists are static and created only when missing, so loaded data outlives this
            // activity.
            if (TabGroupActivity.newsAll == null)
                TabGroupActivity.newsAll = new List<News>();
            if (TabGroupActivity.news == null)
                TabGroupActivity.news = new ArrayList();
            if (TabGroupActivity.newsHome == null)
                TabGroupActivity.newsHome = new ArrayList();

            listView = FindViewById<ListView>(Resource.Id.news_listview);
            // Older Android versions accept AddFooterView only before an adapter is set. Adding a
            // footer and then removing it lets LoadMore attach the subscribe footer later.
            ViewGroup footerView = (ViewGroup)LayoutInflater.Inflate(Resource.Layout.news_listview_footer, listView, false);
            listView.AddFooterView(footerView);

            adapter = new NewsAdapter(this, TabGroupActivity.news);
            listView.Adapter = adapter;

            listView.RemoveFooterView(footerView);
           
            listView.ItemClick += async delegate (object sender, ListView.ItemClickEventArgs e)
            {
                // A position at or past the item count is a footer row, which leads to the
                // subscribe screen. Ad rows are ignored here.
                int position = e.Position;
                object news = position < TabGroupActivity.news.Count ? TabGroupActivity.news[position] : null;

                if (news is NativeAd)
                    return;
                if (position < TabGroupActivity.news.Count)
                {
                    string link = ((News)TabGroupActivity.news[position]).external_link;
                    string title = ((News)TabGroupActivity.news[position]).title;
                    string socialId = ((News)TabGroupActivity.news[position]).socialobject_id;
                    string identifier = ((News)TabGroupActivity.news[position]).identifier;
                    await DRALARIAAnalytics.Instance.DetailTimeline(this, title, socialId, link, identifier);
                    Intent intent = new Intent(this, typeof(NewsDetailActivity));
                    intent.PutExtra("link", link);
                    intent.PutExtra("title", title);
                    // The index lets the detail screen step through neighbouring items by swiping.
                    intent.PutExtra("index", position);
                    intent.PutExtra("tab", "news");
                    parent.StartChildActivity("news detail", intent);
                }
                else
                {
                    Intent intent = new Intent(this, typeof(SubscribeActivity));
                    parent.parent.StartActivityForResult(intent, TabGroupActivity.ACTIVITY_SUBSCRIBE);
                }
            };


            ((IPullToRefresharpView)listView).RefreshActivated += delegate (object sender, EventArgs e)
            {
                TabGroupActivity.ShowProgressDialog();
                LoadData();
            };


            listView.Scroll += delegate (object sender, AbsListView.ScrollEventArgs e)
            {
                lock (Lock)
                {
                    // The first visible row and its pixel offset are saved for OnResume to
                    // restore.
                    currentPosition = e.FirstVisibleItem;
                    View v = listView.GetChildAt(0);
                    top = (v == null) ? 0 : v.Top;
                    visibleThreshold = e.VisibleItemCount;
                    // lastVisibleItem is one past the last visible row. For example, first row 15
                    // with 5 visible gives 20, which equals a total of 20 only at the end. The
                    // last child's bottom must also lie within the list height.
                    int lastVisibleItem = e.FirstVisibleItem + visibleThreshold;
                    if (lastVisibleItem >= e.TotalItemCount && !isLoading && listView.GetChildAt(listView.ChildCount - 1) != null && listView.GetChildAt(listView.ChildCount - 1).Bottom <= listView.Height)
                    {
                        if (preLast != lastVisibleItem)
                        {
                            preLast = lastVisibleItem;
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

            listView.ScrollStateChanged += delegate (object sender, AbsListView.ScrollStateChangedEventArgs e)
            {
                // When scrolling stops and a load is still flagged, LoadMore runs again; its
                // before-id check stops a duplicate fetch.
                if (e.ScrollState == ScrollState.Idle)
                {
                    if (isLoading)
                    {
                        LoadMore();
                    }
                }
            };

            if (TabGroupActivity.news.Count == 0)
            {
                TabGroupActivity.ShowProgressDialog();
                LoadData();
            }

            if (filter != TabGroupActivity.FILTER)
            {
                TabGroupActivity.ShowProgressDialog();
                LoadData();
            }

            if(!isAdDisplayed)
            {
                createAndLoadNativeAds();
                isAdDisplayed = true;        
            }
        }

        protected override async void OnResume()
        {
            base.OnResume();

            await DRALARIAAnalytics.Instance.TimelineVisited(this, "News");
            // A null FILTER never triggers a reload; the saved scroll position is restored
            // instead.
            if (TabGroupActivity.FILTER != null && !TabGroupActivity.FILTER.Equals(filter))
            {
                filter = TabGroupActivity.FILTER;
                TabGroupActivity.ShowProgressDialog();
                LoadData();
            }
            else
            {
                listView.SetSelectionFromTop(currentPosition, top);
            }
        }

        async void LoadData()
        {
            if (Utils.IsInternetConnected(this))
            {
                // With the home menu enabled and a favourite team set, that team replaces the
                // group. For example, a team called "Red Lions" becomes FEED_SUBJECT +
                // "-red-lions".
                string subjectGroup = TabGroupActivity.GROUP == null ? Constants.STARTUP_API_CALL : TabGroupActivity.GROUP;
                if (Constants.ENABLE_HOME_MENU)
                {
                    if (Utils.GetFavoriteTeamName() != null)
                    {
                        subjectGroup = Constants.FEED_SUBJECT + "-" + Utils.GetFavoriteTeamName().Replace(" ", "-").ToLower();
                    }
                }
                List<News> news = await Services.FetchNews(Constants.FEED_URL, Constants.FEED_API_KEY, Utils.GetUserAgent(this), Constants.FEED_SUBJECT, subjectGroup, TabGroupActivity.FILTER, null, true, "20");
                // newsAll keeps every fetched item, including those left off the display, and
                // serves as the paging cursor. Paging state and ad positions are reset because
                // they refer to the old list.
                TabGroupActivity.newsAll.Clear();
                TabGroupActivity.news.Clear();
                TabGroupActivity.newsAll.AddRange(news);
                loadedBeforeId = null;
                preLast = 0;
                adIndex = Constants.Initial_Ad_Display_Position_FBAds;
                adIndexes.Clear();

                for (int i = 0; i < news.Count; i++)
                {
                    News n = news[i];
                    if (!Utils.IsNewsHome(n))
                    {
                        TabGroupActivity.news.Add(n);
                    }
                }
                createAndLoadNativeAds();
                adapter.NotifyDataSetChanged();
                TabGroupActivity.CloseProgressDialog();
                ((IPullToRefresharpView)listView).OnRefreshCompleted();
                isLoading = false;
                listView.SmoothScrollToPosition(0);
            }
            else
            {
                TabGroupActivity.CloseProgressDialog();
                // The dialog uses TabGroupActivity.CONTEXT. Closing it ends the refresh indicator.
                Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(TabGroupActivity.CONTEXT);
                builder.SetMessage(GetString(Resource.String.no_internet));
                builder.SetPositiveButton("Close", (s, e) =>
                {
                    ((IPullToRefresharpView)listView).OnRefreshCompleted();
                    isLoading = false;
                });
                builder.Create().Show();
            }
        }

        async void LoadMore()
        {
            // Users who are not unlimited never page further. They get the subscribe footer once,
            // added the first time the bottom is reached.
            if (!TabGroupActivity.isUnlimited() && TabGroupActivity.news.Count > 0)
            {
                if (!subscribeAdded)
                {
                    subscribeAdded = true;
                    ViewGroup footerView = (ViewGroup)LayoutInflater.Inflate(Resource.Layout.news_listview_subscribe_footer, listView, false);
                    footerView.FindViewById<Button>(Resource.Id.subscribe_button).Click += delegate (object sender, EventArgs e)
                    {
                        Intent intent = new Intent(this, typeof(SubscribeActivity));
                        StartActivity(intent);
                    };
                    listView.AddFooterView(footerView);
                }
                TabGroupActivity.CloseProgressDialog();
                return;
            }

            if (Utils.IsInternetConnected(this))
            {
                if (TabGroupActivity.newsAll != null && TabGroupActivity.newsAll.Count > 0)
                {
                    // The cursor is the identifier of the last item in newsAll, which can be a
                    // hidden item. If a fetch returns nothing, the cursor stays the same, so the
                    // next call stops at this check.
                    string beforeId = TabGroupActivity.newsAll[TabGroupActivity.newsAll.Count - 1].identifier;
                    if (beforeId == loadedBeforeId)
                    {
                        TabGroupActivity.CloseProgressDialog();
                        adapter.NotifyDataSetChanged();
                        return;
                    }
                    loadedBeforeId = beforeId;
                    TabGroupActivity.ShowProgressDialog();
                    string subjectGroup = TabGroupActivity.GROUP == null ? Constants.STARTUP_API_CALL : TabGroupActivity.GROUP;
                    if (Constants.ENABLE_HOME_MENU)
                    {
                        if (Utils.GetFavoriteTeamName() != null)
                        {
                            subjectGroup = Constants.FEED_SUBJECT + "-" + Utils.GetFavoriteTeamName().Replace(" ", "-").ToLower();
                        }
                    }
                    List<News> news = await Services.FetchNews(Constants.FEED_URL, Constants.FEED_API_KEY, Utils.GetUserAgent(this), Constants.FEED_SUBJECT, subjectGroup, TabGroupActivity.FILTER, beforeId, false, "20");
                    TabGroupActivity.newsAll.AddRange(news);
                    int count = 0;
                    for (int i = 0; i < news.Count; i++)
                    {
                        News n = news[i];
                        if (!Utils.IsNewsHome(n))
                        {
                            TabGroupActivity.news.Add(n);
                            count++;
                        }
                    }
                    createAndLoadNativeAds();
                    adapter.NotifyDataSetChanged();
                    TabGroupActivity.CloseProgressDialog();

                    // A page that only adds hidden items leads straight into another fetch.
                    // Starting from 0, at most 11 chained fetches follow before the chain stops.
                    if (count > 0)
                    {
                        loadMoreCycleCount = 0;
                    }
                    else
                    {
                        if (loadMoreCycleCount <= 10)
                        {
                            loadMoreCycleCount++;
                            LoadMore();
                        }
                    }
                    isLoading = false;
                }
            }
            else
            {
                Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(TabGroupActivity.CONTEXT);
                builder.SetMessage(GetString(Resource.String.no_internet));
                builder.SetPositiveButton("Close", (s, e) =>
                {
                    isLoading = false;
                });
                builder.Create().Show();
            }
        }

        void createAndLoadNativeAds()
        {
            if (!TabGroupActivity.IsPurchaseValid() && TabGroupActivity.news != null)
            {
                // Every position from adIndex up to the current row count is reserved. For
                // example, with a start of 3, a separation of 5 and 20 rows, requests go to 3, 8,
                // 13 and 18, and adIndex ends at 23 for the next page.
                while (adIndex < TabGroupActivity.news.Count)
                {
                    adIndexes.Add(adIndex);
                    nativeAd = new NativeAd(this, Constants.FB_PLACEMENT_ID);
                    nativeAd.SetAdListener(this);
                    nativeAd.LoadAd();
                    adIndex = adIndex + Constants.Ad_Separation_FB_NATIVE_ADS;
                }
            }
        }
    }
}
