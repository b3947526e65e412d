using System;
using System.Collections;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using LorveTec.Core;
using PullToRefresharp.Android.Views;
using Xamarin.Facebook.Ads;

namespace com.lorvetec.app
{
    /// <summary>
    /// The Video tab's list of TabGroupActivity.videos, built as InstagramActivity: pull to
    /// refresh reloads, scrolling to the end loads older videos, and a tapped video opens in a web
    /// page.
    /// </summary>
    [Activity(Label = "VideoActivity", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class VideoActivity : Activity, IAdListener
    {
        private VideoGroupActivity parent;
        private ListView listView;
        private VideoAdapter adapter;
        private string filter;
        private readonly object Lock = new object();
        private bool isLoading;
        private static int currentPosition = 0;
        private static int top = 0;
        private bool subscribeAdded = false;
        private string loadedBeforeId = null;
        private int preLast;

        private NativeAd nativeAd;
        private int adIndex = Constants.Initial_Ad_Display_Position_FBAds;
        private List<int> adIndexes = new List<int>();

        public void OnAdLoaded(IAd ad)
        {
            if (!TabGroupActivity.IsPurchaseValid())
            {
                try
                {
                    ((NativeAd)ad).SetAdListener(this);
                    int index = adIndexes[0];
                    adIndexes.RemoveAt(0);
                    TabGroupActivity.videos.Insert(index, ad);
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

            parent = (VideoGroupActivity)Parent;
            filter = TabGroupActivity.FILTER;

            if (TabGroupActivity.videos == null)
            {
                TabGroupActivity.videos = new ArrayList();
            }
            listView = FindViewById<ListView>(Resource.Id.listView);
            adapter = new VideoAdapter(this, TabGroupActivity.videos);
            listView.Adapter = adapter;

            listView.ItemClick += async (object sender, AdapterView.ItemClickEventArgs e) =>
            {
                int position = e.Position;
                if (position < TabGroupActivity.videos.Count && TabGroupActivity.videos[position] is NativeAd)
                {
                    return;
                }
                if (position < TabGroupActivity.videos.Count)
                {
                    LorveTec.Core.Video video = (LorveTec.Core.Video)TabGroupActivity.videos[position];
                    await DRALARIAAnalytics.Instance.DetailTimeline(this, video.title, video.socialobject_id, video.link, video.id);

                    Intent intent = new Intent(this, typeof(WebViewActivity));
                    intent.PutExtra("title", video.title);
                    intent.PutExtra("link", video.link);
                    StartActivity(intent);
                }
                else
                {
                    Intent intent = new Intent(this, typeof(SubscribeActivity));
                    parent.parent.StartActivityForResult(intent, TabGroupActivity.ACTIVITY_SUBSCRIBE);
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
                    currentPosition = e.FirstVisibleItem;
                    View v = listView.GetChildAt(0);
                    top = (v == null) ? 0 : v.Top;

                    int lastInScreen = e.FirstVisibleItem + e.VisibleItemCount;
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
                        isLoading = false;
                    }
                }
            };

            if (TabGroupActivity.videos.Count == 0 || filter != TabGroupActivity.FILTER)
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

            await DRALARIAAnalytics.Instance.TimelineVisited(this, "Video");

            if (TabGroupActivity.FILTER != null && !TabGroupActivity.FILTER.Equals(filter))
            {
                filter = TabGroupActivity.FILTER;
                LoadData();
            }
            else
            {
                listView.SetSelectionFromTop(currentPosition, top);
            }
        }

        /// <summary>
        /// The group the Home tab loaded this list with: the favourite team's when the home menu
        /// is on, else the chosen group or the startup call.
        /// </summary>
        private string GetGroup()
        {
            string group = TabGroupActivity.GROUP == null ? Constants.STARTUP_API_CALL : TabGroupActivity.GROUP;
            if (Constants.ENABLE_HOME_MENU && Utils.GetFavoriteTeamName() != null)
            {
                group = Constants.FEED_SUBJECT + "-" + Utils.GetFavoriteTeamName().Replace(" ", "-").ToLower();
            }
            return group;
        }

        private async void LoadData()
        {
            if (Utils.IsInternetConnected(this))
            {
                TabGroupActivity.ShowProgressDialog();

                List<LorveTec.Core.Video> videos = await Services.FetchVideo(Constants.FEED_URL, Constants.FEED_API_KEY, Utils.GetUserAgent(this), Constants.FEED_SUBJECT, GetGroup(), TabGroupActivity.FILTER, null, true);
                isLoading = false;
                TabGroupActivity.videos.Clear();
                TabGroupActivity.videos.AddRange(videos);

                adIndex = Constants.Initial_Ad_Display_Position_FBAds;
                adIndexes.Clear();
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
                alert.SetPositiveButton("Close", (senderAlert, args) =>
                {
                    ((IPullToRefresharpView)listView).OnRefreshCompleted();
                    isLoading = false;
                }).Create().Show();
            }
        }

        private async void LoadMore()
        {
            if (!TabGroupActivity.isUnlimited() && TabGroupActivity.videos.Count > 0)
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
                if (TabGroupActivity.videos.Count > 0)
                {
                    string beforeId = ((LorveTec.Core.Video)TabGroupActivity.videos[TabGroupActivity.videos.Count - 1]).id;
                    if (beforeId == loadedBeforeId)
                    {
                        return;
                    }
                    loadedBeforeId = beforeId;

                    TabGroupActivity.ShowProgressDialog();
                    List<LorveTec.Core.Video> videos = await Services.FetchVideo(Constants.FEED_URL, Constants.FEED_API_KEY, Utils.GetUserAgent(this), Constants.FEED_SUBJECT, GetGroup(), TabGroupActivity.FILTER, beforeId, false);
                    TabGroupActivity.videos.AddRange(videos);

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
            if (!TabGroupActivity.IsPurchaseValid() && TabGroupActivity.videos != null)
            {
                while (adIndex < TabGroupActivity.videos.Count)
                {
                    adIndexes.Add(adIndex);
                    nativeAd = new NativeAd(this, Constants.FB_PLACEMENT_ID);
                    nativeAd.SetAdListener(this);
                    nativeAd.LoadAd();

                    adIndex += Constants.Ad_Separation_FB_NATIVE_ADS;
                }
            }
        }
    }
}
