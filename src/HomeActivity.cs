/*
 * Shows the home news feed inside HomeGroupActivity as a pull-to-refresh ListView over the shared
 * TabGroupActivity.newsHome list, with native ads spliced in at fixed spacing. LoadData replaces
 * the list with a fresh first page. LoadMore then pages older items, using the identifier of the
 * last fetched item as the before key, and calls itself until about twenty home items were added
 * in the cycle or the capped-tier limit is reached. createAndLoadNativeAds queues target positions
 * in adIndexes and starts one ad request per position; OnAdLoaded later pops the oldest position
 * and inserts the ad there. The isLoading flag is raised before loads start and cleared when a
 * cycle ends, and the scroll listener only triggers LoadMore while it is clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;
using System.Collections;
using System.Threading.Tasks;

using LorveTec.Core;
using PullToRefresharp.Android.Views;
using Java.Lang;

using Xamarin.Facebook.Ads;

namespace com.lorvetec.app
{
    [Activity(Label = "HomeActivity", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]

    public class HomeActivity : Activity, IAdListener
    {

        /// <summary>
        /// Overwritten on every scroll with the number of visible rows, so it always equals the
        /// visible count.
        /// </summary>
        int visibleThreshold = 1;

        /// <summary>
        /// Next list position that will get an ad request; LoadData resets it to the initial
        /// position and each request advances it by Ad_Separation_FB_NATIVE_ADS.
        /// </summary>
        int adIndex = Constants.Initial_Ad_Display_Position_FBAds;
        /// <summary>
        /// Positions waiting for an ad, in request order; OnAdLoaded consumes them from the front.
        /// </summary>
        List<int> adIndexes = new List<int>();

        /// <summary>
        /// Serializes the scroll handler body, which reads and writes the paging state below.
        /// </summary>
        readonly object Lock = new object();
        ListView listView;
        HomeGroupActivity parent;

        private HomeAdapter adapter;
        private string filter;
        private bool isLoading;
        private bool isSubscribeSuggestionDisplayed;
        /// <summary>
        /// Static so the scroll offset survives a new instance of this activity; OnResume restores
        /// it when no reload is needed.
        /// </summary>
        private static int currentPosition;
        private static int top;
        private bool subscribeAdded = false;

        NativeAd nativeAd;


        /// <summary>
        /// Before key of the last LoadMore request; seeing the same key again means the previous
        /// page added nothing new, so paging stops. Pull-to-refresh resets it.
        /// </summary>
        string loadedBeforeId = null;
        /// <summary>
        /// FirstVisibleItem plus VisibleItemCount at the last scroll-triggered load, so the same
        /// end position does not trigger twice.
        /// </summary>
        private int preLast;
        /// <summary>
        /// Consecutive LoadMore rounds that added no home items; reset to zero whenever a round
        /// adds at least one.
        /// </summary>
        private int loadMoreCycleCount;
        /// <summary>
        /// Home items added during the current load cycle, compared against 20 to decide whether to
        /// fetch another page.
        /// </summary>
        private int currentPageCount;

        ProgressDialog progressDialog;


        /// <summary>
        /// Skipped entirely when a purchase is valid. Positions are used in request order, so with
        /// pending [5, 15] the first ad to finish goes to 5 whatever request it came from, and the
        /// insert shifts later rows down by one. Any exception, including one from an empty
        /// adIndexes or an index past the list end, is swallowed and the ad is not shown.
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


                    TabGroupActivity.newsHome.Insert(index, ad);
                    adapter.NotifyDataSetChanged();

                }

                catch (System.Exception)
                {
                }
              
            }
        }

        /// <summary>
        /// Errors are ignored, so a failed request leaves its position queued and the next ad that
        /// loads takes it.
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

            SetContentView(Resource.Layout.home);
            // The hosting parent must be a HomeGroupActivity; child navigation and the subscribe
            // flow go through it.
            parent = (HomeGroupActivity)Parent;

            #region progress

            // The loading dialog is created once per activity with the group as its context, and
            // ShowProgressDialog and CloseProgressDialog reuse it.
            progressDialog = new ProgressDialog(parent);
            progressDialog.Indeterminate = false;
            progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
            progressDialog.SetMessage("Loading...");
            progressDialog.SetCancelable(false);

            #endregion

            filter = TabGroupActivity.FILTER;

            #region inits
            // The shared lists are created only if missing, so the code below can assume none of
            // them is null.
            if (TabGroupActivity.newsAll == null)
                TabGroupActivity.newsAll = new List<News>();

            if (TabGroupActivity.news == null)
                TabGroupActivity.news = new ArrayList();

            if (TabGroupActivity.newsHome == null)
                TabGroupActivity.newsHome = new ArrayList();

            if (TabGroupActivity.newsHomeAll == null)
                TabGroupActivity.newsHomeAll = new List<News>();


            #endregion
            #region uiLAyoutSetup

            listView = FindViewById<ListView>(Resource.Id.listView);

            // Adding a footer before setting the adapter and removing it right after leaves the
            // list wrapped for footers, so LoadMore can add the subscribe footer later; older
            // Android versions refuse footers added only after the adapter is set.
            ViewGroup footer = (ViewGroup)LayoutInflater.Inflate(Resource.Layout.footer_pull_to_refresh, listView, false);
            listView.AddFooterView(footer);
            adapter = new HomeAdapter(this, TabGroupActivity.newsHome);
            listView.Adapter = adapter;

            listView.RemoveFooterView(footer);

            // Rows past the end of newsHome can only be the footer, which opens SubscribeActivity
            // through the tab host for a result; ad rows ignore the click.
            listView.ItemClick += async (object sender, AdapterView.ItemClickEventArgs e) =>
            {
                int position = e.Position;

                if (position < TabGroupActivity.newsHome.Count && TabGroupActivity.newsHome[position] is NativeAd)
                {
                    return;
                }
                
                if (position < TabGroupActivity.newsHome.Count)
                {
                    var link = ((News)TabGroupActivity.newsHome[position]).external_link;
                    var title = ((News)TabGroupActivity.newsHome[position]).title;
                    string dralaria_clicked_id = ((News)TabGroupActivity.newsHome[position]).socialobject_id;
                    string dralaria_clicked_attribution = ((News)TabGroupActivity.newsHome[position]).identifier;
                                     
                    // The analytics call is awaited, so the detail screen opens only after it
                    // returns.
                    await DRALARIAAnalytics.Instance.DetailTimeline(this, title, dralaria_clicked_id, link, dralaria_clicked_attribution);

                    var intent = new Intent(this, typeof(NewsDetailActivity));
                    intent.PutExtra("link", link);
                    intent.PutExtra("title", title);
                    // Index and tab tell the detail screen which shared list and position the
                    // article came from.
                    intent.PutExtra("index", position);
                    intent.PutExtra("tab", "home");

                    parent.StartChildActivity("news detail", intent);
                }
                else
                {
                    var intent = new Intent(this, typeof(SubscribeActivity));
                    parent.parent.StartActivityForResult(intent, TabGroupActivity.ACTIVITY_SUBSCRIBE);
                }
            };

            ((IPullToRefresharpView)listView).RefreshActivated += (sender, e) =>
            {
                // Clearing the before key lets paging start again from the fresh first page.
                this.isLoading = true;
                loadedBeforeId = null;

                LoadData();
            };

            // Fewer than five items means the group's startup load left too little, so a full
            // reload runs; otherwise the items already loaded are reused.
            if (TabGroupActivity.newsHome.Count < 5)
            {
                this.isLoading = true;
                LoadData();
            }
            #endregion
            #region loadMoretLogic
            // Worked case: FirstVisibleItem 15 with 5 visible of 20 total gives 20 >= 20. The last
            // child's bottom must also lie within the list height, and preLast must not already be
            // 20, so reaching the same end again does not load twice.
            listView.Scroll += (object sender, AbsListView.ScrollEventArgs e) =>
            {

                lock (Lock)
                {
                    currentPosition = e.FirstVisibleItem;

                    var v = listView.GetChildAt(0);

                    top = (v == null) ? 0 : v.Top;


                    this.visibleThreshold = e.VisibleItemCount;

                    if (e.FirstVisibleItem + this.visibleThreshold >= e.TotalItemCount 
                         && !this.isLoading && listView.GetChildAt(listView.ChildCount - 1) != null 
                           && listView.GetChildAt(listView.ChildCount - 1).Bottom <= listView.Height && (this.preLast != e.FirstVisibleItem + this.visibleThreshold))
                    {
                        this.preLast = e.FirstVisibleItem + this.visibleThreshold;
                        this.isLoading = true;
                        this.LoadMore();
                    }
                }

            };
            #endregion
            if (filter != TabGroupActivity.FILTER)
            {
                this.isLoading = true;
                LoadData();
            }

           

        }

        /// <summary>
        /// Refresh checks run in priority order and at most one reload happens per resume. If the
        /// white list and team both changed, only the white-list flag is cleared here, and the team
        /// flag triggers another reload on a later resume.
        /// </summary>
        protected async override void OnResume()
        {
            base.OnResume();
            // The visit is reported before the refresh decision, and that decision waits for the
            // report to finish.
            await DRALARIAAnalytics.Instance.TimelineVisited(this, "Featured Articles");

            #region refreshLogic
            if (TabGroupActivity.FILTER != filter)
            {
                filter = TabGroupActivity.FILTER;
                this.isLoading = true;
                LoadData();

            }
            else if (TabGroupActivity.whiteListChanged)
            {
                this.isLoading = true;
                LoadData();
                TabGroupActivity.whiteListChanged = false;
            }
            else if (TabGroupActivity.favoriteTeamChanged)
            {

                this.isLoading = true;
                LoadData();
                TabGroupActivity.favoriteTeamChanged = false;

            }
            else
            {
                // With nothing changed, the scroll offset saved by the scroll listener is
                // restored.
                listView.SetSelectionFromTop(currentPosition, top);
            }
            #endregion
        }
        #region logicMethods
        async void LoadData()
        {
            if (Utils.IsInternetConnected(this))
            {
                ShowProgressDialog();

                // The group falls back to the startup call, and the favorite team overrides it
                // when the home menu is enabled: subject S with team "Red Lions" gives
                // "S-red-lions".
                string subjectGroup = TabGroupActivity.GROUP == null ? Constants.STARTUP_API_CALL : TabGroupActivity.GROUP;
                if (Constants.ENABLE_HOME_MENU && Utils.GetFavoriteTeamName() != null)
                {
                    subjectGroup = Constants.FEED_SUBJECT + "-" + Utils.GetFavoriteTeamName().Replace(" ", "-").ToLower();
                }

                // First page, so no before key is passed.
                List<News> news = await Services.FetchNews(Constants.FEED_URL, Constants.FEED_API_KEY, Utils.GetUserAgent(this), Constants.FEED_SUBJECT, subjectGroup, TabGroupActivity.FILTER, null, true, "100");

                // The lists and ad state are cleared only after the fetch returns, so the old
                // items stay visible while it runs; ad positions restart from the initial value.
                TabGroupActivity.newsHome.Clear();
                TabGroupActivity.newsHomeAll.Clear();
                adIndex = Constants.Initial_Ad_Display_Position_FBAds;
                adIndexes.Clear();

                int count = news.Count;
                if (count > 0)
                {
                    // newsHomeAll keeps every fetched item, including ones filtered out of the
                    // home list, and its last identifier becomes LoadMore's before key.
                    TabGroupActivity.newsHomeAll.AddRange(news);

                    for (int i = 0; i < count; i++)
                    {
                        News s = news[i];

                        if (Utils.IsNewsHome(s))
                        {
                            TabGroupActivity.newsHome.Add(s);
                        }
                    }

                    int homeCount = TabGroupActivity.newsHome.Count;
                    // Under 20 home items, LoadMore continues the cycle and takes over closing the
                    // dialog and clearing isLoading.
                    if (homeCount < 20)
                    {
                        this.currentPageCount = homeCount;
                        LoadMore();
                    }
                    else
                    {
                       createAndLoadNativeAds();
                        adapter.NotifyDataSetChanged();
                         
                        CloseProgressDialog();
                        ((IPullToRefresharpView)listView).OnRefreshCompleted();
                        this.isLoading = false;
                        listView.SmoothScrollToPosition(0);
                    }
                }
                else
                {
                    adapter.NotifyDataSetChanged();
                    // On an empty result, isLoading stays raised for five seconds, then the dialog
                    // closes and an alert is shown.
                    await Task.Delay(5000);

                   
                    this.isLoading = false;

                    CloseProgressDialog();
                    ((IPullToRefresharpView)listView).OnRefreshCompleted();

                    // Alerts use the shared TabGroupActivity.CONTEXT rather than this activity.
                    AlertDialog.Builder alert = new AlertDialog.Builder(TabGroupActivity.CONTEXT);
                    alert.SetMessage(GetString(Resource.String.error_no_content));
                    alert.SetPositiveButton("Close", (sender, e) =>
                    {
                      
                    }).Create().Show();
                }

              
            }
            else
            {
                // When offline, isLoading is cleared only when the alert's Close button is
                // pressed, so scrolling cannot start loads while the alert is up.
                CloseProgressDialog();
                ((IPullToRefresharpView)listView).OnRefreshCompleted();
                AlertDialog.Builder alert = new AlertDialog.Builder(TabGroupActivity.CONTEXT);
                alert.SetMessage(GetString(Resource.String.no_connection));
                alert.SetPositiveButton("Close", (sender, e) =>
                {
                    ((IPullToRefresharpView)listView).OnRefreshCompleted();
                    this.isLoading = false;
                }).Create().Show();
            }
        }

        async void LoadMore()
        {
            // Without unlimited access the list stops at 20 rows, and ads count toward that total.
            // The subscribe footer is added at most once, and isLoading is left as it is.
            if (!TabGroupActivity.isUnlimited() && TabGroupActivity.newsHome.Count >= 20)
            {
                if (!subscribeAdded)
                {
                    this.subscribeAdded = true;
                    ViewGroup footer = (ViewGroup)LayoutInflater.Inflate(Resource.Layout.subscribe_suggestion, listView, false);
                    footer.FindViewById<Button>(Resource.Id.subscribe_suggestion_button).Click += (sender, e) =>
                    {
                        var intent = new Intent(this, typeof(SubscribeActivity));
                        this.StartActivity(intent);
                    };
                    listView.AddFooterView(footer);
                }
                ((IPullToRefresharpView)listView).OnRefreshCompleted();
                CloseProgressDialog();
              
                return;
            }

            if (Utils.IsInternetConnected(this))
            {
                // When newsHomeAll is empty nothing happens at all; the dialog and isLoading are
                // left unchanged.
                if (TabGroupActivity.newsHomeAll != null && TabGroupActivity.newsHomeAll.Count > 0)
                {
                    // The identifier of the last fetched item, home or not, is the cursor for the
                    // next older page.
                    string beforeKey = TabGroupActivity.newsHomeAll[TabGroupActivity.newsHomeAll.Count - 1].identifier;

                    if (beforeKey == loadedBeforeId)
                    {
                        CloseProgressDialog();
                        ((IPullToRefresharpView)listView).OnRefreshCompleted();
                        adapter.NotifyDataSetChanged();
                        this.isLoading = false;
                        return;
                    }

                    this.loadedBeforeId = beforeKey;

                    ShowProgressDialog();
                    string subjectGroup = TabGroupActivity.GROUP == null ? Constants.STARTUP_API_CALL : TabGroupActivity.GROUP;
                    if (Constants.ENABLE_HOME_MENU && Utils.GetFavoriteTeamName() != null)
                    {
                        subjectGroup = Constants.FEED_SUBJECT + "-" + Utils.GetFavoriteTeamName().Replace(" ", "-").ToLower();
                    }

                    var news = await Services.FetchNews(Constants.FEED_URL, Constants.FEED_API_KEY, Utils.GetUserAgent(this), Constants.FEED_SUBJECT, subjectGroup, TabGroupActivity.FILTER, beforeKey, false, "100");

                  

                    // Every fetched item is kept so the next cursor follows the real end of the
                    // feed.
                    TabGroupActivity.newsHomeAll.AddRange(news);

                    var HomeCount = 0;
                    for (int i = 0; i < news.Count; i++)
                    {
                        News s = news[i];

                        if (Utils.IsNewsHome(s))
                        {
                            TabGroupActivity.newsHome.Add(s);

                            HomeCount++;
                        }

                    }

                    // Worked case: LoadData finds 12 home items, so the count is 12. A page adding
                    // 5 makes 17, still under 20, so another page follows; one adding 6 makes 23,
                    // and the cycle ends.
                    currentPageCount += HomeCount;

                    // Ads are requested for any positions the new rows now cover.
                    createAndLoadNativeAds();

                    if (HomeCount > 0)
                    {
                        loadMoreCycleCount = 0;
                        if (currentPageCount < 20)
                        {
                            LoadMore();
                        }
                        else
                        {
                            adapter.NotifyDataSetChanged();
                            
                            ((IPullToRefresharpView)listView).OnRefreshCompleted();
                            CloseProgressDialog();
                            this.isLoading = false;
                        }
                    }
                    else if (loadMoreCycleCount <= 10)
                    {
                        loadMoreCycleCount++;
                        adapter.NotifyDataSetChanged();
                        LoadMore();
                    }
                    else if (TabGroupActivity.newsHome.Count == 0)
                    {
                        AlertDialog.Builder alert = new AlertDialog.Builder(TabGroupActivity.CONTEXT);
                        alert.SetMessage(GetString(Resource.String.error_no_content));
                        alert.SetPositiveButton("Close", (sender, e) =>
                        {
                          
                        }).Create().Show();

                     

                        adapter.NotifyDataSetChanged();
                        ((IPullToRefresharpView)listView).OnRefreshCompleted();
                        CloseProgressDialog();
                        this.isLoading = false;
                    }
                    else
                    {
                        adapter.NotifyDataSetChanged();
                        ((IPullToRefresharpView)listView).OnRefreshCompleted();
                       
                        CloseProgressDialog();

                        ((IPullToRefresharpView)listView).OnRefreshCompleted();
                        this.isLoading = false;
                    }
                }
            }
            else
            {
                CloseProgressDialog();
                AlertDialog.Builder alert = new AlertDialog.Builder(TabGroupActivity.CONTEXT);
                alert.SetMessage(GetString(Resource.String.no_connection));
                alert.SetPositiveButton("Close", (sender, e) =>
                {
                    this.isLoading = false;
                }).Create().Show();
            }
        }


        public void ShowProgressDialog()
        {
            // Guards against showing the same dialog twice when loads chain.
            if (!progressDialog.IsShowing)
            {
                progressDialog.Show();
            }
        }

        public void CloseProgressDialog()
        {
            // Hide keeps the dialog object so later loads can show it again.
            progressDialog.Hide();
        }

        #endregion

        /// <summary>
        /// With initial position P, spacing S and N rows, requests go to P, P+S, P+2S and so on
        /// while below N. adIndex persists across pages, so later pages only request positions that
        /// are newly covered, and the nativeAd field keeps only the latest request.
        /// </summary>
        private void createAndLoadNativeAds()
        {
            if (TabGroupActivity.IsPurchaseValid())
            {

            }
            else if (TabGroupActivity.newsHome != null)
            {
                while (adIndex < TabGroupActivity.newsHome.Count)
                {
                    adIndexes.Add(adIndex);

                    nativeAd = new NativeAd(this, Constants.FB_PLACEMENT_ID);
                    nativeAd.SetAdListener(this);
                    AdSettings.AddTestDevice("YOUR_TEST_DEVICE_HASH");
                    nativeAd.LoadAd();

                    adIndex = adIndex + Constants.Ad_Separation_FB_NATIVE_ADS;
                }
            }
        }
    }
}
