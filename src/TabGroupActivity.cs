/*
 * Hosts the main tabbed screen: five tabs that each run their own activity, two side drawers, and
 * a header that shows either a title or a favourites/other-news segment. The left drawer is built
 * from string and icon arrays, and the right drawer from a bundled XML menu. Both drawers are
 * rebuilt whenever login, signup or subscription state may have changed. Subscription state lives
 * in static fields: the billing connection stores the first subscription purchase, and every
 * resume reads a stored free-trial expiry. isUnlimited combines these to decide which categories
 * are locked. Picking a category stores it in the static FILTER or GROUP and restarts this
 * activity with the same values as intent extras.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.Xml;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Content.PM;
using Android.Widget;
using Android.OS;
using Android.Util;
using Android.Graphics;
using Android.Preferences;
using Android.Support.V4.Widget;
using Android.Content.Res;

using Android.Gms.Analytics;

using Xamarin.Facebook;
using Xamarin.Facebook.Login.Widget;
using Xamarin.Facebook.Login;

using Xamarin.InAppBilling;

using Parse;

using HockeyApp;

using Firebase;
using Firebase.Iid;

using LorveTec.Core;

using System.Timers;
using Android.Provider;

namespace com.lorvetec.app
{
    [Activity(Label = "", Theme = "@style/Theme.Rightnow", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class TabGroupActivity : TabActivity, AdapterView.IOnItemClickListener
    {
        /// <summary>
        /// Set true only on the first resume that finds no "signup" preference, just before the
        /// registration screen opens.
        /// </summary>
        public static Boolean IsFirstTime = false;
        /// <summary>
        /// These feed caches are public static, so any code can read or replace them without an
        /// instance of this activity.
        /// </summary>
        public static ArrayList news = null;
        public static ArrayList newsHome = null;
        public static List<News> newsHomeAll = null;
        public static List<News> newsAll = null;
        public static ArrayList twitters = null;
        public static ArrayList instagrams = null;
        public static ArrayList facebooks = null;
        public static ArrayList videos = null;
        public static List<Group> groups = null;
        /// <summary>
        /// Preference key for the home segment choice; a missing key counts as true, so favourites
        /// is the default side.
        /// </summary>
        public static string IS_FAVOURITES = "IS_FAVORITE";
        /// <summary>
        /// Request codes checked in OnActivityResult: 0 returns a filter or group choice, 1 returns
        /// a subscribe value.
        /// </summary>
        public static int ACTIVITY_GROUP = 0;
        public static int ACTIVITY_SUBSCRIBE = 1;
        /// <summary>
        /// Static so ShowProgressDialog and CloseProgressDialog work without an instance; the
        /// dialog is only created in OnCreate, so it must have run first.
        /// </summary>
        private static ProgressDialog progressDialog;
		/// <summary>
		/// After a right-drawer category click exactly one of FILTER and GROUP is set: links
		/// containing "group=" go to GROUP, all others to FILTER. TITLE keeps that category's title
		/// for the header breadcrumb.
		/// </summary>
		public static string FILTER = null;
		public static string GROUP = null;
		public static string TITLE = "";
		public static string SUBSCRIBE = "subscrible";
		public static bool whiteListChanged;
		public static bool favoriteTeamChanged;

        public static Context CONTEXT;

        private InAppBillingServiceConnection _serviceConnection;
        /// <summary>
        /// Set by the billing connection to the first subscription purchase, or to null; any
        /// non-null value counts as paid in IsPurchaseValid and isUnlimited.
        /// </summary>
        public static Purchase purchase = null;
        public static DateTime trialExpiredDate;
        /// <summary>
        /// Refreshed on every resume by checkFreeTrial, with trialExpiredDate set to the stored
        /// expiry whether or not the trial has ended.
        /// </summary>
        public static bool isFreeTrial = false;

        private DrawerLayout drawerLayout;
        private CustomActionBarDrawerToggle actionBarDrawerToggle;
        private ListView menuLeftDrawer;
        private ListView menuRightDrawer;
        private NavDrawerListAdapter leftAdapter;
        private NavRightListAdapter rightAdapter;
        private List<NavDrawerItem> leftDrawerItems;
        private List<NavRightItem> rightDrawerItems;
        /// <summary>
        /// Non-null while the right drawer shows a submenu. OnItemClick then indexes this list
        /// instead of rightDrawerItems, so it must be cleared whenever the root list is put back.
        /// </summary>
        private List<NavRightItem> rightDrawerSubItems;
        private Button btnBack;
        private LinearLayout layoutBack;
        private Button btnFavorites;
        private Button btnOtherNews;
        private LinearLayout segmentControls;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            RequestWindowFeature(WindowFeatures.ActionBar);

            // REGISTER HOCKEYAPP
            CrashManager.Register(this, GetString(Resource.String.hockeyapp_key));

            // Initialized before any handler is attached, so the first exception caught can
            // already be written.
            TraceWriter.Initialize();

            // Bind exception events (exceptions that occur on the UI thread) to write method. (You could also bind to CurrentDomain.UnhandledException for exceptions
            // from child threads.) A crash report is sent when the app shutdown.
            AndroidEnvironment.UnhandledExceptionRaiser += (sender, args) =>
            {
                TraceWriter.WriteTrace(args.Exception);
                // Mark the exception as handled, to allow the app to continue working
                args.Handled = true;
            };

            // Exceptions from other threads can't be marked handled here; they are only written to
            // the trace.
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                TraceWriter.WriteTrace(args.ExceptionObject);
            };

            // Faulted tasks whose exceptions were never awaited are traced as well; the exception
            // is not marked observed.
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (sender, args) =>
            {
                TraceWriter.WriteTrace(args.Exception);
            };

            SetContentView(Resource.Layout.tab_group);

            CONTEXT = this;

            // progress dialog
            progressDialog = new ProgressDialog(this);
            // The spinner can't be cancelled, so once shown only CloseProgressDialog removes it.
            progressDialog.Indeterminate = true;
            progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
            progressDialog.SetMessage("Loading...");
            progressDialog.SetCancelable(false);
            // =================================

            drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            LayoutInflater inflater = LayoutInflater.From(this);

            // Left drawer
            menuLeftDrawer = FindViewById<ListView>(Resource.Id.left_drawer);

            // Each drawer gets a header view that takes adapter position 0, so OnItemClick
            // subtracts one from the clicked position to index its lists.
            View layoutLeftHeader = inflater.Inflate(Resource.Layout.drawer_header, menuLeftDrawer, false);
            menuLeftDrawer.AddHeaderView(layoutLeftHeader);
            // Both drawers share this activity as click listener; OnItemClick tells them apart by
            // the container.
            menuLeftDrawer.OnItemClickListener = this;
            loadLeftDrawer();
            // ==============================================================

            // Right drawer
            menuRightDrawer = FindViewById<ListView>(Resource.Id.right_drawer);

            View layoutRightHeader = inflater.Inflate(Resource.Layout.drawer_header, menuRightDrawer, false);
            btnBack = layoutRightHeader.FindViewById<Button>(Resource.Id.back_button);
            btnBack.Click += (object sender, EventArgs e) =>
            {
                BackToRootMenu();
            };
            layoutBack = layoutRightHeader.FindViewById<LinearLayout>(Resource.Id.layoutback);
            menuRightDrawer.AddHeaderView(layoutRightHeader);
            menuRightDrawer.OnItemClickListener = this;
            loadRightDrawer();
            // ==============================================================

            Button btn_settings = FindViewById<Button>(Resource.Id.btnSettings);
            Button btn_group = FindViewById<Button>(Resource.Id.imageGroup);
            segmentControls = FindViewById<LinearLayout>(Resource.Id.layout_left_buttons);
            LinearLayout btnSettingsLayout = FindViewById<LinearLayout>(Resource.Id.btnSettingsLayout);
            LinearLayout btnGroupLayout = FindViewById<LinearLayout>(Resource.Id.btnGroupLayout);

            // Each button and its surrounding layout open the same drawer, so the whole area
            // responds to taps.
            btn_settings.Click += (object sender, EventArgs e) =>
            {
                ShowSettingMenu(btn_settings);
            };
            btnSettingsLayout.Click += (object sender, EventArgs e) =>
               {
                   ShowSettingMenu(btn_settings);
               };
            btn_group.Click += (object sender, EventArgs e) =>
            {
                ShowGroupMenu();
            };
            btnGroupLayout.Click += (object sender, EventArgs e) =>
               {
                   ShowGroupMenu();
               };

            // Tabs
            CreateTab(typeof(HomeGroupActivity), "home", "", Resource.Drawable.tab_home);
            // The home tab, added first, is the tab shown at start; the tags are the tab
            // identifiers.
            CreateTab(typeof(TwitterGroupActivity), "twitter", "", Resource.Drawable.tab_twitter);
            CreateTab(typeof(FacebookGroupActivity), "facebook", "", Resource.Drawable.tab_facebook);
            CreateTab(typeof(InstagramGroupActivity), "instagram", "", Resource.Drawable.tab_instagram);
            CreateTab(typeof(VideoGroupActivity), "video", "", Resource.Drawable.tab_video);

            // Each indicator is the custom view from CreateTab; removing the padding lets it fill
            // its cell.
            for (int i = 0; i < TabHost.TabWidget.ChildCount; i++)
            {
                // Look for the title view to ensure this is an indicator and not a divider.
                TextView tv = (TextView)TabHost.TabWidget.GetChildAt(i).FindViewById(Android.Resource.Id.Title);

                if (tv != null)
                {
                    TabHost.TabWidget.GetChildAt(i).SetPadding(0, 0, 0, 0);
                }
            }

            // Styles the segment buttons from the stored IS_FAVOURITES choice.
            segmentSelected();
            // ==============================================================

            // INAPP
            _serviceConnection = new InAppBillingServiceConnection(this, Constants.IAB_KEY);
            // When billing connects, the first subscription purchase returned becomes the static
            // purchase; a null or empty list clears it, which relocks premium entries the next
            // time the drawers are rebuilt.
            _serviceConnection.OnConnected += () =>
            {
                var purchase = _serviceConnection.BillingHandler.GetPurchases(ItemType.Subscription);
                if (purchase != null && purchase.Count > 0)
                {
                    TabGroupActivity.purchase = purchase[0];
                }
                else
                {
                    TabGroupActivity.purchase = null;
                }
            };
            _serviceConnection.Connect();

            // Static events raised by the login and signup screens; the handlers close that
            // screen, rebuild both drawers and open settings.
            LoginActivity.LoginFinished += new EventHandler(HandleLoginFinished);
            RegisterActivity.SignupFinished += new EventHandler(HandleSignupFinished);

            string token = FirebaseInstanceId.Instance.Token;
        }

		protected override async void OnResume()
		{
			base.OnResume();
			// The awaits finish before the first-run check and trial refresh run; because the
			// method is async void, Android doesn't wait for any of it.
			await ((App)Application).OnApplicationResume();

            ISharedPreferences sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(this);

            // First launch only: the flag is written before the registration screen opens, so
            // later resumes skip it even if registration is left unfinished.
            if (!sharedPreferences.GetBoolean("signup", false))
            {
                ISharedPreferencesEditor editor = sharedPreferences.Edit();
                editor.PutBoolean("signup", true);
                editor.Apply();

                IsFirstTime = true;
                StartActivity(typeof(RegisterActivity));
            }

            // Cleared because checkFreeTrial rebuilds the right drawer with its root list, and
            // click indexing must match that list.
            rightDrawerSubItems = null;

            checkFreeTrial();
		}

		protected override async void OnPause()
		{
			base.OnPause();
			await ((App)Application).OnApplicationPause();
		}

        protected override void OnDestroy()
        {
            base.OnDestroy();
            LoginActivity.LoginFinished -= HandleLoginFinished;
            RegisterActivity.SignupFinished -= HandleSignupFinished;
        }

        /// <summary>
        /// Adds the seconds to the epoch in UTC, then converts to the device's local zone; for
        /// example, 86400 gives one day after the epoch, shown in local time.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            // Unix timestamp is seconds past epoch
            System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            dtDateTime = dtDateTime.AddSeconds(unixTimeStamp).ToLocalTime();
            return dtDateTime;
        }

        private void checkFreeTrial()
        {
            ISharedPreferences sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(this);
            // The expiry is stored as Unix seconds. A missing value defaults to 0, the epoch,
            // which lies in the past, so no trial is active.
            DateTime expiry_date = UnixTimeStampToDateTime(sharedPreferences.GetLong("free_trial_expiry_date", 0));
            trialExpiredDate = expiry_date;
            // The comparison is inclusive, so the trial still counts at the exact expiry moment.
            if(DateTime.Now <= expiry_date)
            {
                isFreeTrial = true;
            }
            else
            {
                isFreeTrial = false;
            }

            // The drawers are rebuilt after the flag changes so lock icons and hidden entries
            // match the new state.
            loadLeftDrawer();
            loadRightDrawer();
        }

        void HandleLoginFinished(object sender, EventArgs ea)
        {
            System.Console.WriteLine("Login finished");

            // Arguments of another type skip the close and the rebuild, but settings still open.
            LoginFinishedEventArgs eventArgs = ea as LoginFinishedEventArgs;
            if (eventArgs != null)
            {
                // close login activity
                if (eventArgs.Context != null)
                {
                    System.Console.WriteLine("Finished Login Activity");
                    eventArgs.Context.Finish();
                }

                loadLeftDrawer();
                loadRightDrawer();
            }

            StartSettingActivity();
        }

        void HandleSignupFinished(object sender, EventArgs ea)
        {
            System.Console.WriteLine("Register Signup finished");

            SignupFinishedEventArgs eventArgs = ea as SignupFinishedEventArgs;
            if (eventArgs != null)
            {
                // close register activity
                if (eventArgs.Context != null)
                {
                    System.Console.WriteLine("Finished Register Activity");
                    eventArgs.Context.Finish();
                }

                loadLeftDrawer();
                loadRightDrawer();
            }

            StartSettingActivity();
        }

        /// <summary>
        /// ClearTop brings an existing instance of the target screen to the front and closes the
        /// activities above it, instead of stacking a new copy.
        /// </summary>
        private void StartSettingActivity()
        {
            if (Constants.ENABLE_HOME_MENU)
            {
                Intent intent = new Intent(this, typeof(TeamSettingActivity));
                intent.AddFlags(ActivityFlags.ClearTop);
                this.StartActivity(intent);
            }
            else
            {
                Intent intent = new Intent(this, typeof(SettingActivity));
                intent.AddFlags(ActivityFlags.ClearTop);
                this.StartActivity(intent);
            }
        }

        private void loadLeftDrawer()
        {
            // Titles and icons are parallel arrays read with the same index i, so both must keep
            // the same order.
            var list = Resources.GetStringArray(Resource.Array.array_left_menu);
            var icons = Resources.ObtainTypedArray(Resource.Array.array_left_icons);

            leftDrawerItems = new List<NavDrawerItem>();

            for (int i = 0; i < list.Count(); i++)
            {
                // Skipped entries shift every later entry up one position, so leftDrawerItems
                // positions no longer match array indexes; this is why OnItemClick matches by
                // title.
                if (i == Navigator.GET_FULL_ACCESS && Constants.TURN_OFF_SUBSCRIPTION)
                {
                    continue;
                }

				// The coupon entry is hidden once a subscription purchase exists or when
				// subscriptions are switched off.
				if (i == Navigator.COUPON_CODE && purchase != null)
				{
					continue;
				}

				if (i == Navigator.COUPON_CODE && Constants.TURN_OFF_SUBSCRIPTION)
				{
					continue;
				}

				if(i== Navigator.TEAM_SETTING && !Constants.ENABLE_HOME_MENU)
				{
                    continue;
				}

                // Entry 0 becomes "Logout" for a logged-in user; OnItemClick accepts either title
                // for it.
                if (ParseUser.CurrentUser != null && i == Navigator.LOGIN)
                {
                    leftDrawerItems.Add(new NavDrawerItem("Logout", icons.GetResourceId(i, -1)));
                }
                else
                {
                    leftDrawerItems.Add(new NavDrawerItem(list[i], icons.GetResourceId(i, -1)));
                }
            }

            // Releases the typed array; every icon id has already been read.
            icons.Recycle();

            leftAdapter = new NavDrawerListAdapter(this, leftDrawerItems);
            menuLeftDrawer.Adapter = leftAdapter;

            // Every rebuild creates a new toggle and sets it as the drawer listener; opening or
            // closing either drawer refreshes the options menu.
            actionBarDrawerToggle = new CustomActionBarDrawerToggle(this, drawerLayout, Resource.Drawable.app_icon, Resource.String.drawer_open, Resource.String.drawer_open);

            actionBarDrawerToggle.DrawerClosed += (object sender, ActionBarDrawerEventArgs e) =>
            {
                InvalidateOptionsMenu();
            };

            actionBarDrawerToggle.DrawerOpened += (object sender, ActionBarDrawerEventArgs e) =>
            {
                InvalidateOptionsMenu();
            };

            drawerLayout.SetDrawerListener(actionBarDrawerToggle);

            actionBarDrawerToggle.SyncState();
        }

        private void loadRightDrawer()
        {
            // Each child of the root element is one menu entry, and its fields are read by child
            // position rather than by name, so the node order in the bundled file must stay fixed.
            XmlDocument xmlDocument = new XmlDocument();

            String text;
            using (var reader = new StreamReader(Resources.OpenRawResource(Resource.Raw.menu)))
                text = reader.ReadToEnd();

            xmlDocument.LoadXml(text);

            rightDrawerItems = new List<NavRightItem>();

            foreach (XmlNode xmlItem in xmlDocument.ChildNodes[0].ChildNodes)
            {
                NavRightItem item = new NavRightItem();

                // Positions 1, 3, 5 and 7 hold the title, type, link and subscribe flag. Type 2
                // entries have no link, so their flag sits at 5 and their subitems at 7.
                item.Title = xmlItem.ChildNodes[1].InnerText;
                int type = int.Parse(xmlItem.ChildNodes[3].InnerText);
                item.Type = type;

                if (type == 0 || type == 1)
                {
                    String link = xmlItem.ChildNodes[5].InnerText;

                    item.Link = link;
                    // The flag comes from the node's name, not its text. That name must read
                    // "true" or "false" in any case, or bool.Parse throws a FormatException and
                    // the drawer isn't built.
                    item.IsSubscribe = bool.Parse(xmlItem.ChildNodes[7].Name);
                    // An entry is locked when it needs a subscription and none of purchase, trial
                    // or switch is active; otherwise type 0 shows a caret and type 1 an arrow.
                    if (item.IsSubscribe && !isUnlimited())
                    {
                        item.Icon = Resource.Drawable.ic_menu_lock;
                    }
                    else
                    {
                        item.Icon = (type == 0) ? Resource.Drawable.ic_menu_caret : Resource.Drawable.ic_menu_arrow;
                    }
                }
                else
                {
                    item.IsSubscribe = bool.Parse(xmlItem.ChildNodes[5].Name);
                    if (item.IsSubscribe && !isUnlimited())
                    {
                        item.Icon = Resource.Drawable.ic_menu_lock;
                    }
                    else
                    {
                        item.Icon = Resource.Drawable.ic_menu_arrow;
                    }

                    // Subitems always get a caret or a lock, whatever their own type.
                    item.SubItems = new List<NavRightItem>();
                    foreach (XmlNode xmlSubItem in xmlItem.ChildNodes[7].ChildNodes)
                    {
                        NavRightItem subItem = new NavRightItem();

                        subItem.Title = xmlSubItem.ChildNodes[1].InnerText;
                        subItem.Type = int.Parse(xmlSubItem.ChildNodes[3].InnerText);
                        subItem.Link = xmlSubItem.ChildNodes[5].InnerText;
                        subItem.IsSubscribe = bool.Parse(xmlSubItem.ChildNodes[7].Name);

                        if (subItem.IsSubscribe && !isUnlimited())
                        {
                            subItem.Icon = Resource.Drawable.ic_menu_lock;
                        }
                        else
                        {
                            subItem.Icon = Resource.Drawable.ic_menu_caret;
                        }

                        item.SubItems.Add(subItem);
                    }

                    // An icon of 0 drops the icon for any entry with subitems, including a lock
                    // chosen above; the click handler still checks IsSubscribe.
                    if (item.SubItems.Count > 0)
                    {
                        item.Icon = 0;
                    }
                }

                rightDrawerItems.Add(item);
            }

            rightAdapter = new NavRightListAdapter(this, rightDrawerItems);
            menuRightDrawer.Adapter = rightAdapter;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Removes the home item from the options menu before the base class builds it.
            menu.RemoveItem(Android.Resource.Id.Home);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            return base.OnPrepareOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toggle gets the first chance, so a tap on the drawer icon is consumed before the
            // switch runs.
            if (actionBarDrawerToggle.OnOptionsItemSelected(item))
            {
                return true;
            }

            switch (item.ItemId)
            {
                // The settings id is reported as handled without any action here.
                case Resource.Id.btnSettings:
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);
            // Syncs the toggle's indicator with the drawer state once restoration has finished.
            actionBarDrawerToggle.SyncState();
        }

        /// <summary>
        /// Orientation changes arrive here instead of recreating the activity, as declared in the
        /// attribute, so the toggle is told directly.
        /// </summary>
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            actionBarDrawerToggle.OnConfigurationChanged(newConfig);
        }

        /// <summary>
        /// Each tab runs its own activity through the intent and uses a custom indicator that shows
        /// only the given icon.
        /// </summary>
        private void CreateTab(Type activityType, string tag, string label, int drawableId)
        {
            var intent = new Intent(this, activityType);
            intent.AddFlags(ActivityFlags.NewTask);

            var spec = TabHost.NewTabSpec(tag);

			var rootView = LayoutInflater.From(TabHost.Context).Inflate(Resource.Layout.tab_separator, null);
            ImageView imageIcon = rootView.FindViewById<ImageView>(Resource.Id.imgSeperator);
            imageIcon.SetImageResource(drawableId);

            spec.SetIndicator(rootView);

            spec.SetContent(intent);

            TabHost.AddTab(spec);
        }
        
		public void setCustomTitle(string title)
		{
			// Adds the parent category as a breadcrumb when a category other than All or Home is
			// chosen with a filter that isn't the startup call, with or without its "group=" or
			// "list=" prefix. For example, TITLE "Sports" with title "Scores" gives "Sports", the
			// chevron string, then "Scores".
			if (!string.IsNullOrEmpty(TITLE) && !TITLE.Equals("All") && !TITLE.Equals("Home") && !string.IsNullOrEmpty(FILTER) && !FILTER.Equals(Constants.STARTUP_API_CALL) && !FILTER.Equals(Constants.STARTUP_API_CALL.Replace("group=", "")) && !FILTER.Equals(Constants.STARTUP_API_CALL.Replace("list=", "")))
			{
				title = TITLE + GetString(Resource.String.chevron_right) + title;
			}

			// For a chosen group, the same prefix is added unless the group is the startup call.
			// The two conditions exclude each other through FILTER, so the prefix is added at most
			// once.
			if (!string.IsNullOrEmpty(GROUP) && string.IsNullOrEmpty(FILTER) && !GROUP.Equals(Constants.STARTUP_API_CALL) && string.IsNullOrEmpty(FILTER))
			{
				title = TITLE + GetString(Resource.String.chevron_right) + title;
			}

            var tvTitle = FindViewById<TextView>(Resource.Id.titile_text_view);
            if (tvTitle != null)
            {
                tvTitle.SetText(title, TextView.BufferType.Normal);
            }
            // The title replaces the segment buttons; enableSegment does the reverse.
            tvTitle.Visibility = ViewStates.Visible;
            segmentControls.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Shows the favourites/other-news segment for the home tab. Each button stores its choice
        /// in IS_FAVOURITES, restyles both buttons and asks the home activity to reload.
        /// </summary>
        public void enableSegment(HomeGroupActivity homeGroupActivity)
        {
            FindViewById<TextView>(Resource.Id.titile_text_view).Visibility = ViewStates.Gone;
            segmentControls.Visibility = ViewStates.Visible;

            btnFavorites = FindViewById<Button>(Resource.Id.btnFavorites);
            btnOtherNews = FindViewById<Button>(Resource.Id.btnOtherNews);

            btnFavorites.Click += (object sender, EventArgs e) =>
            {
                // Apply writes to disk later but updates the in-memory values at once, so
                // segmentSelected and LoadHomeScreen already read the new choice.
                ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(homeGroupActivity).Edit();
                editor.PutBoolean(IS_FAVOURITES, true);
                editor.Apply();

                segmentSelected();
                homeGroupActivity.LoadHomeScreen();
            };

            btnOtherNews.Click += (object sender, EventArgs e) =>
            {
                ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(homeGroupActivity).Edit();
                editor.PutBoolean(IS_FAVOURITES, false);
                editor.Apply();

                segmentSelected();
                homeGroupActivity.LoadHomeScreen();
            };
        }

        void segmentSelected()
        {
            var sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(this);

            // The selected side gets dark blue text and a clicked background, and the other side
            // gets white text.
            if (sharedPreferences.GetBoolean(IS_FAVOURITES, true) == true)
            {
                btnFavorites.Selected = true;
                btnFavorites.SetTextColor(Resources.GetColor(Resource.Color.dark_blue));
                btnFavorites.SetBackgroundResource(Resource.Drawable.tab_left_click);

                btnOtherNews.Selected = false;
                btnOtherNews.SetTextColor(Resources.GetColor(Resource.Color.white));
                btnOtherNews.SetBackgroundResource(Resource.Drawable.tab_right);
            }
            else
            {
                btnFavorites.Selected = false;
                btnFavorites.SetTextColor(Resources.GetColor(Resource.Color.white));
                btnFavorites.SetBackgroundResource(Resource.Drawable.tab_left);

                btnOtherNews.Selected = true;
                btnOtherNews.SetTextColor(Resources.GetColor(Resource.Color.dark_blue));
                btnOtherNews.SetBackgroundResource(Resource.Drawable.tab_right_click);
            }
        }


       // ==========================================================

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Any result other than Ok leaves FILTER, GROUP and SUBSCRIBE unchanged.
            if(requestCode == ACTIVITY_GROUP && resultCode == Result.Ok)
			{
				FILTER = data.GetStringExtra("filter");
				GROUP = data.GetStringExtra("group");
                System.Console.WriteLine("FILTER: " + FILTER);
			}
            if(requestCode == ACTIVITY_SUBSCRIBE && resultCode == Result.Ok)
			{
                SUBSCRIBE = data.GetStringExtra("subscribe");
			}

        }

        public void ShowSettingMenu(View v)
        {
            // Opening one drawer first closes the other, so at most one is open at a time;
            // ShowGroupMenu mirrors this.
            drawerLayout.CloseDrawer(menuRightDrawer);

            if (drawerLayout.IsDrawerOpen(menuLeftDrawer))
                drawerLayout.CloseDrawer(menuLeftDrawer);
            else
                drawerLayout.OpenDrawer(menuLeftDrawer);
        }

        public void ShowGroupMenu()
        {
            drawerLayout.CloseDrawer(menuLeftDrawer);

            if (drawerLayout.IsDrawerOpen(menuRightDrawer))
                drawerLayout.CloseDrawer(menuRightDrawer);
            else
                drawerLayout.OpenDrawer(menuRightDrawer);
        }

        /// <summary>
        /// Puts the root list back and clears rightDrawerSubItems so click positions index the root
        /// list again.
        /// </summary>
        public void BackToRootMenu()
        {
            rightDrawerSubItems = null;
            rightAdapter = new NavRightListAdapter(this, rightDrawerItems);
            menuRightDrawer.Adapter = rightAdapter;
            layoutBack.Visibility = ViewStates.Gone;
        }

        public static void ShowProgressDialog()
        {
            progressDialog.Show();
        }

        public static void CloseProgressDialog()
        {
            progressDialog.Dismiss();
        }

        // IAB FUNCTION
        public static bool IsPurchaseValid()
        {
            // True whenever the billing connection has stored a purchase; unlike isUnlimited,
            // trials and the switch don't count here.
            if(purchase != null)
            {
                return true;
            }
            return false;
        }

        public static bool isUnlimited()
        {
            // Premium entries open when any of these three holds.
            if(purchase != null || isFreeTrial || Constants.TURN_OFF_SUBSCRIPTION)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Back closes an open drawer first, left before right; only when both are closed does it
        /// leave the activity.
        /// </summary>
        public override void OnBackPressed()
        {
            if (drawerLayout.IsDrawerOpen(menuLeftDrawer))
            {
                drawerLayout.CloseDrawer(menuLeftDrawer);
                return;
            }

            if (drawerLayout.IsDrawerOpen(menuRightDrawer))
            {
                drawerLayout.CloseDrawer(menuRightDrawer);
                return;
            }

            base.OnBackPressed();
        }

        /// <summary>
        /// Opens the subscription screen when a locked right-drawer entry is tapped.
        /// </summary>
        private void GoToGetFullAccess()
        {
	        Intent intent = new Intent(this, typeof(SubscribeActivity));
	        this.StartActivity(intent);
	    }   
        // =======================================================================

		public void OnItemClick(AdapterView container, View view, int position, long id)
        {
            // Left drawer container
            if (container == this.menuLeftDrawer)
            {
                // Position 0 is the header view, so it is ignored and list items are read at
                // position - 1.
                if (position <= 0)
                    return;

                var menus = Resources.GetStringArray(Resource.Array.array_left_menu);
                var selected = leftDrawerItems[position - 1];

                // Titles are matched instead of positions because loadLeftDrawer may skip entries.
                if (selected.Title.Equals(menus[Navigator.LOGIN]) || selected.Title.Equals("Logout"))
                {
                    if (ParseUser.CurrentUser == null)
                    {
                        Intent intent = new Intent(this, typeof(LoginActivity));
                        this.StartActivity(intent);
                    }
                    else
                    {
                        // Logging out needs a connection; without one a toast appears and the
                        // drawer stays open.
                        if (!Utils.IsInternetConnected(this))
                        {
                            string _error = "Please check that you have an internet connection and try again.";
                            Toast.MakeText(this, String.Format("{0}: {1}", GetString(Resource.String.app_name), _error), ToastLength.Long).Show();
                            return;
                        }

                        // A Facebook-linked account is also logged out of the Facebook SDK before
                        // the Parse logout. The drawers are then rebuilt so entry 0 shows its
                        // login title again.
                        if (ParseFacebookUtils.IsLinked(ParseUser.CurrentUser))
                        {
                            LoginManager.Instance.LogOut();
                        }
                        ParseUser.LogOut();
                        loadLeftDrawer();
                        loadRightDrawer();
                    }
                    drawerLayout.CloseDrawer(menuLeftDrawer);
                }
				else if (selected.Title.Equals(menus[Navigator.SHARE_WITH_FRIEND]))
				{
					Intent intent = new Intent(this, typeof(RecommendFriendsActivity));
					this.StartActivity(intent);

					drawerLayout.CloseDrawer(menuLeftDrawer);
				}
				else if (selected.Title.Equals(menus[Navigator.GET_FULL_ACCESS]))
				{
					Intent intent = new Intent(this, typeof(SubscribeActivity));
					this.StartActivity(intent);

					drawerLayout.CloseDrawer(menuLeftDrawer);
				}
				else if (selected.Title.Equals(menus[Navigator.TEAM_SETTING]))
				{
                    Intent intent = new Intent(this, typeof(TeamSettingActivity));
                    this.StartActivity(intent);

					drawerLayout.CloseDrawer(menuLeftDrawer);
				}
				else if (selected.Title.Equals(menus[Navigator.NEWS_SETTING]))
                {
                    Intent intent = new Intent(this, typeof(SettingActivity));
					this.StartActivity(intent);

					drawerLayout.CloseDrawer(menuLeftDrawer);
				}
				else if (selected.Title.Equals(menus[Navigator.FEED_BACK]))
				{
					Intent intent = new Intent(this, typeof(FeedbackActivity));
					this.StartActivity(intent);

					drawerLayout.CloseDrawer(menuLeftDrawer);
				}
				else if (selected.Title.Equals(menus[Navigator.SUGGESTION]))
				{
					Intent intent = new Intent(this, typeof(SuggestionActivity));
					this.StartActivity(intent);

					drawerLayout.CloseDrawer(menuLeftDrawer);
				}
				else if (selected.Title.Equals(menus[Navigator.COUPON_CODE]))
				{
					Intent intent = new Intent(this, typeof(CouponCodeActivity));
					this.StartActivity(intent);

					drawerLayout.CloseDrawer(menuLeftDrawer);
				}
                else if (selected.Title.Equals(menus[Navigator.ABOUT]))
                {
                    Intent intent = new Intent(this, typeof(AboutActivity));
                    this.StartActivity(intent);

                    drawerLayout.CloseDrawer(menuLeftDrawer);
                }
            }
            // Right drawer container
            else
            {
                // The header row works like the back button.
                if (position == 0)
                {
                    BackToRootMenu();
                    return;
                }

                NavRightItem selected = null;

                // While a submenu is shown, positions refer to its subitems.
                if (rightDrawerSubItems != null)
                    selected = rightDrawerSubItems[position - 1];
                else
                    selected = rightDrawerItems[position - 1];

                // Locked entries lead to the subscription screen instead.
                if (!selected.IsSubscribe || isUnlimited())
                {
                    if (selected.Type == 0)
                    {
                        drawerLayout.CloseDrawer(menuRightDrawer);

                        // For example, a link containing "group=" becomes GROUP with FILTER null,
                        // and any other link becomes FILTER with GROUP null.
                        if (selected.Link.Contains("group="))
                        {
                            GROUP = selected.Link;
                            FILTER = null;
                        }
                        else
                        {
                            GROUP = null;
                            FILTER = selected.Link;
                        }

						TITLE = selected.Title;

                        // Reuses this activity's own intent with the new extras, then finishes and
                        // restarts the activity with animations off, so the tabs rebuild for the
                        // chosen category.
                        Intent intent = this.Intent;

                        this.OverridePendingTransition(0, 0);

                        intent.AddFlags(ActivityFlags.NoAnimation);
                        if (FILTER != null)
                        {
                            intent.PutExtra("filter", FILTER);
                        }
                        if (GROUP != null)
                        {
                            intent.PutExtra("group", GROUP);
                        }

                        this.Finish();

					    this.OverridePendingTransition(0, 0);

					    this.StartActivity(intent);                      
                    }
                    else if (selected.Type == 1)
                    {
                        drawerLayout.CloseDrawer(menuRightDrawer);

                        Intent intent = new Intent(this, typeof(WebViewActivity));
                        intent.PutExtra("title", selected.Title);
                        intent.PutExtra("link", selected.Link);
                        this.StartActivity(intent);
                    }
                    else if (selected.Type == 2)
                    {
                        // Type 2 swaps the adapter to the submenu and shows the back row;
                        // BackToRootMenu undoes both.
                        rightDrawerSubItems = selected.SubItems;
                        rightAdapter = new NavRightListAdapter(this, rightDrawerSubItems);
                        menuRightDrawer.Adapter = rightAdapter;

                        layoutBack.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        rightDrawerSubItems = null;
                    }
                }
                else
                {
                    GoToGetFullAccess();
                    drawerLayout.CloseDrawer(menuRightDrawer);
                }
            }
        }
    }
}
