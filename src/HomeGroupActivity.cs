/*
 * Hosts the home tab's screens as embedded child activities and keeps its own stack of their ids.
 * On creation it replaces the shared TabGroupActivity lists and starts six async fetches: groups,
 * news, tweets, Instagram, Facebook and videos. Each fetch raises its own busy flag, stores its
 * data, clears the flag and calls LoadHomeScreen, which proceeds only when every flag is clear. It
 * then closes the shared progress dialog and starts HomeActivity or NewsActivity as the first
 * child, based on the IS_FAVOURITES preference. Back presses pop the id stack through
 * FinishActivityFromChild, showing the previous child's window again or finishing the group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using LorveTec.Core;

namespace com.lorvetec.app
{
    [Activity(Label = "NewsGroupActivity", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class HomeGroupActivity : ActivityGroup
    {
        /// <summary>
        /// Ids of started children in start order; the last entry is the one on screen.
        /// </summary>
        List<string> _idList;

        public TabGroupActivity parent;

        /// <summary>
        /// One busy flag per fetch; LoadHomeScreen waits until all six are false.
        /// </summary>
        bool _isLoadingFacebook;
        bool _isLoadingInstagram;
        bool _isLoadingTweet;
        bool _isLoadingNews;
        bool _isLoadingVideo;
        bool _isLoadingGroup;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // The parent must be a TabGroupActivity, and its segment control is pointed at this
            // group on create and again on every resume.
            this.parent = (TabGroupActivity)Parent;
            this.parent.enableSegment(this);
            _idList = new List<string>();
            if (Utils.IsInternetConnected(this))
            {
                LoadDatas();
            }
            else
            {
                // Offline at creation, the alert's Close button finishes the whole group.
                AlertDialog.Builder alert = new AlertDialog.Builder(TabGroupActivity.CONTEXT);
                alert.SetMessage(GetString(Resource.String.no_connection));
                alert.SetPositiveButton("Close", (sender, e) =>
                {
                    Finish();
                }).Create().Show();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            this.parent.enableSegment(this);
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        /// <summary>
        /// Starts the child activity.
        /// </summary>
        /// <param name='id'>
        /// Identifier.
        /// </param>
        /// <param name='intent'>
        /// Intent.
        /// </param>
        public void StartChildActivity(string id, Intent intent)
        {
            // ClearTop makes a start with an existing id bring that child back rather than stack a
            // second copy inside it.
            intent.AddFlags(ActivityFlags.ClearTop);
            // use LocalActivityManager to StartChildActivity
            Window window = LocalActivityManager.StartActivity(id, intent);
            // Only a successful start pushes the id, and even an id already listed is pushed
            // again, so opening "news detail" twice leaves two entries.
            if (window != null)
            {
                _idList.Add(id);
                //set view of Activity A to GroupActivity
                SetContentView(window.DecorView);
            }
        }

        /// <summary>
        /// Finishs the activity from child.
        /// </summary>
        /// <param name='child'>
        /// Child.
        /// </param>
        /// <param name='requestCode'>
        /// Request code.
        /// </param>
        public override void FinishActivityFromChild(Activity child, int requestCode)
        {
            // use LocalActivityManager
            var lam = LocalActivityManager;

            // get Position
            var position = _idList.Count - 1;

            // Activity Of current View
            if (position < 1)
            {
                // With one child or none there is nothing to go back to, so the group itself
                // finishes.
                Finish();
                return;
            }

            //Delete current Activity from _idList and
            //Delete The Activity of current View from LocalActivityManager
            lam.DestroyActivity(_idList[position], true);
            // Worked case: ["first", "news detail"] destroys the detail, leaves ["first"], and
            // restarts "first" with its own intent to get its window back.
            _idList.RemoveAt(position);

            position--;
            string id = _idList[position];
            // If the previous child is no longer in the manager, the group finishes instead of
            // showing an empty view.
            if (lam.GetActivity(id) != null)
            {
                var intent = lam.GetActivity(id).Intent;
                var window = lam.StartActivity(id, intent);
                SetContentView(window.DecorView);
            }
            else
                Finish();
        }
        /// <summary>
        /// Handles the key down event
        /// </summary>
        /// <param name='keyCode'>
        /// Key code.
        /// </param>
        /// <param name='e'>
        /// E.
        /// </param>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // Back is consumed on key down so the default handling never runs; OnKeyUp performs
            // the back action.
            if (keyCode == Keycode.Back)
            {
                return true;
            }

            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// Handles the KeyUP event
        /// </summary>
        public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                OnBackPressed();
                return true;
            }

            return base.OnKeyUp(keyCode, e);

        }

        public override void OnBackPressed()
        {
            // With one child or none, back does nothing here, so the first screen stays up.
            var length = _idList.Count;
            if (length > 1)
            {
                Activity current = LocalActivityManager.GetActivity(_idList[length - 1]);
                FinishActivityFromChild(current, 0);
            }

        }

        private void LoadDatas()
        {
            // New list instances drop whatever every tab had loaded before.
            TabGroupActivity.newsHome = new ArrayList();
            TabGroupActivity.newsHomeAll = new List<News>();
            TabGroupActivity.news = new ArrayList();
            TabGroupActivity.newsAll = new List<News>();

            TabGroupActivity.ShowProgressDialog();

            // Connectivity is checked again, and offline only an alert is shown with the dialog
            // closed.
            if (Utils.IsInternetConnected(this))
            {
                // Each fetch sets its flag before its first await, so all six flags are normally
                // raised before any of them completes and calls LoadHomeScreen.
                LoadGroups();
                LoadNews();
                LoadTweets();
                LoadInstagrams();
                LoadFacebooks();
                LoadVideos();
            }
            else
            {
                TabGroupActivity.CloseProgressDialog();
                AlertDialog.Builder alert = new AlertDialog.Builder(TabGroupActivity.CONTEXT);
                alert.SetMessage(GetString(Resource.String.no_connection));
                alert.SetPositiveButton("Close", (sender, e) =>
                {

                }).Create().Show();
            }
        }

        private async void LoadGroups()
        {
            _isLoadingGroup = true;
            // Groups are fetched for the startup call, whatever group or team is selected.
            TabGroupActivity.groups = await Services.FetchListInGroup(Constants.FEED_URL, Constants.FEED_API_KEY, Utils.GetUserAgent(this),
                                                               Constants.FEED_SUBJECT, Constants.STARTUP_API_CALL, false);
            _isLoadingGroup = false;
            LoadHomeScreen();
        }

        private async void LoadNews()
        {
            _isLoadingNews = true;
            // Same group rule as the other fetches: the selected group or the startup call,
            // overridden by the favorite-team slug when the home menu is on.
            string subjectGroup = TabGroupActivity.GROUP == null ? Constants.STARTUP_API_CALL : TabGroupActivity.GROUP;
            if (Constants.ENABLE_HOME_MENU && Utils.GetFavoriteTeamName() != null)
            {
                subjectGroup = Constants.FEED_SUBJECT + "-" + Utils.GetFavoriteTeamName().Replace(" ", "-").ToLower();
            }

            TabGroupActivity.newsAll = await Services.FetchNews(Constants.FEED_URL, Constants.FEED_API_KEY, Utils.GetUserAgent(this),
                                                         Constants.FEED_SUBJECT, subjectGroup, TabGroupActivity.FILTER, null, false, "20");

            // Both names now refer to one list, so HomeActivity's Clear and AddRange on
            // newsHomeAll also change newsAll.
            TabGroupActivity.newsHomeAll = TabGroupActivity.newsAll;
            // Each item goes to exactly one list: the home list when Utils.IsNewsHome accepts it,
            // otherwise the general news list.
            for (var i = 0; i < TabGroupActivity.newsAll.Count; i++)
            {
                News s = TabGroupActivity.newsAll[i];
                if (Utils.IsNewsHome(s))
                {
                    TabGroupActivity.newsHome.Add(s);
                }
                else
                {
                    TabGroupActivity.news.Add(s);
                }
            }
            _isLoadingNews = false;
            LoadHomeScreen();
        }

        private async void LoadTweets()
        {
            _isLoadingTweet = true;
            string subjectGroup = TabGroupActivity.GROUP == null ? Constants.STARTUP_API_CALL : TabGroupActivity.GROUP;
            if (Constants.ENABLE_HOME_MENU && Utils.GetFavoriteTeamName() != null)
            {
                subjectGroup = Constants.FEED_SUBJECT + "-" + Utils.GetFavoriteTeamName().Replace(" ", "-").ToLower();
            }

            List<Tweet> twiterNews = await Services.FetchTwiter(Constants.FEED_URL, Constants.FEED_API_KEY, Utils.GetUserAgent(this),
                                                         Constants.FEED_SUBJECT, subjectGroup, TabGroupActivity.FILTER, null, false);

            // Each load replaces the list, so results from a previous run never mix in.
            TabGroupActivity.twitters = new ArrayList();
            TabGroupActivity.twitters.AddRange(twiterNews);
            _isLoadingTweet = false;
            LoadHomeScreen();
        }

        private async void LoadFacebooks()
        {
            _isLoadingFacebook = true;
            string subjectGroup = TabGroupActivity.GROUP == null ? Constants.STARTUP_API_CALL : TabGroupActivity.GROUP;
            if (Constants.ENABLE_HOME_MENU && Utils.GetFavoriteTeamName() != null)
            {
                subjectGroup = Constants.FEED_SUBJECT + "-" + Utils.GetFavoriteTeamName().Replace(" ", "-").ToLower();
            }

            List<Facebook> facebookNews = await Services.FetchFacebook(Constants.FEED_URL, Constants.FEED_API_KEY, Utils.GetUserAgent(this),
                                                                Constants.FEED_SUBJECT, subjectGroup, TabGroupActivity.FILTER, null, false);

            TabGroupActivity.facebooks = new ArrayList();
            TabGroupActivity.facebooks.AddRange(facebookNews);
            _isLoadingFacebook = false;
            LoadHomeScreen();
        }

        private async void LoadInstagrams()
        {
            _isLoadingInstagram = true;
            string subjectGroup = TabGroupActivity.GROUP == null ? Constants.STARTUP_API_CALL : TabGroupActivity.GROUP;
            if (Constants.ENABLE_HOME_MENU && Utils.GetFavoriteTeamName() != null)
            {
                subjectGroup = Constants.FEED_SUBJECT + "-" + Utils.GetFavoriteTeamName().Replace(" ", "-").ToLower();
            }

            List<Instagram> instagramNews = await Services.FetchInstagram(Constants.FEED_URL, Constants.FEED_API_KEY, Utils.GetUserAgent(this),
                                                                   Constants.FEED_SUBJECT, subjectGroup, TabGroupActivity.FILTER, null, false);

            TabGroupActivity.instagrams = new ArrayList();
            TabGroupActivity.instagrams.AddRange(instagramNews);
            _isLoadingInstagram = false;
            LoadHomeScreen();
        }

        private async void LoadVideos()
        {
            _isLoadingVideo = true;
            string subjectGroup = TabGroupActivity.GROUP == null ? Constants.STARTUP_API_CALL : TabGroupActivity.GROUP;
            if (Constants.ENABLE_HOME_MENU && Utils.GetFavoriteTeamName() != null)
            {
                subjectGroup = Constants.FEED_SUBJECT + "-" + Utils.GetFavoriteTeamName().Replace(" ", "-").ToLower();
            }

            var videoNews = await Services.FetchVideo(Constants.FEED_URL, Constants.FEED_API_KEY, Utils.GetUserAgent(this),
                                               Constants.FEED_SUBJECT, subjectGroup, TabGroupActivity.FILTER, null, false);

            TabGroupActivity.videos = new ArrayList();
            TabGroupActivity.videos.AddRange(videoNews);
            _isLoadingVideo = false;
            LoadHomeScreen();
        }

        public void LoadHomeScreen()
        {
            // Only the call from the last fetch to finish passes this check, and that call starts
            // the first child.
            if (!_isLoadingFacebook && !_isLoadingGroup && !_isLoadingInstagram && !_isLoadingNews && !_isLoadingTweet && !_isLoadingVideo)
            {
                TabGroupActivity.CloseProgressDialog();

                Android.Content.ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(this);
                // The preference defaults to true, so when it is unset the home feed opens first.
                if (prefs.GetBoolean(TabGroupActivity.IS_FAVOURITES, true))
                {
                    StartChildActivity("first", new Intent(this, typeof(HomeActivity)));
                }
                else
                {
                    StartChildActivity("news", new Intent(this, typeof(NewsActivity)));
                }
            }
        }
    }
}
