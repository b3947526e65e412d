/*
 * Lets the user pick a default team from a list downloaded from the feed server. OnCreate reads
 * the stored favourite id, prepares its spinner dialog and binds TeamSettingAdapter to the
 * settings list. LoadData then fetches the list asynchronously, copies it into that same list and
 * tells the adapter to refresh. The adapter saves the selection itself. When
 * TabGroupActivity.IsFirstTime is set, the action bar shows Back and Next, and leaving the screen
 * goes to RegisterActivity instead of TabGroupActivity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

using LorveTec.Core;

namespace com.lorvetec.app
{
    [Activity(Label = "TeamSettingActivity", Theme = "@style/Theme.Ixberia", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class TeamSettingActivity : ABActivity
    {
        /// <summary>
        /// Each instance shows and closes its own dialog.
        /// </summary>
        ProgressDialog progressDialog;

        ListView listView;

        TeamSettingAdapter adapter;

        /// <summary>
        /// The adapter holds this same list instance. LoadData adds to it instead of replacing it,
        /// so NotifyDataSetChanged is enough for new rows to appear.
        /// </summary>
        List<SocialObject> settings = new List<SocialObject>();

        string favoriteTeam;

        string lastWhiteListItem;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // May be null or empty; the adapter then falls back to the first downloaded team.
            favoriteTeam = Utils.GetFavoriteTeamId();

            SetContentView(Resource.Layout.activity_team_setting);

            setUpActionBar(this.Resources.GetString(Resource.String.team_setting_title));

            setUpActionBarButtons();

            // Init Progressdialog
            progressDialog = new ProgressDialog(this);
            progressDialog.Indeterminate = false;
            progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
            progressDialog.SetMessage("Loading...");
            progressDialog.SetCancelable(false);

            TextView dragInstruction = FindViewById<TextView>(Resource.Id.drag_instruction);
            dragInstruction.Text = GetString(Resource.String.choose_deafult_team1);

            listView = FindViewById<ListView>(Resource.Id.team_setting_list_view);

            adapter = new TeamSettingAdapter(this, settings);
            // The list is still empty here, so with no stored favourite nothing is chosen yet. The
            // call is repeated after loading.
            adapter.SetFavoriteTeam(favoriteTeam);
            listView.Adapter = adapter;

            LoadData();

        }

        public override void OnBackPressed()
        {
            // The base call finishes this activity; the next screen is started after it.
            base.OnBackPressed();

            // Start TabGroupActivity
            StartTabGroupActivity();
        }

        /// <summary>
        /// Start the Home Screen
        /// </summary>
        void StartTabGroupActivity()
        {
            

            // ClearTop reuses an existing instance of the target and closes any activities above
            // it.
            if (TabGroupActivity.IsFirstTime)
            {
                Intent intent = new Intent(this, typeof(RegisterActivity));
                intent.AddFlags(ActivityFlags.ClearTop);
                StartActivity(intent);
            }
            else
            {
                Intent intent = new Intent(this, typeof(TabGroupActivity));
                intent.AddFlags(ActivityFlags.ClearTop);
                StartActivity(intent);
            }
               
        }

        private async void LoadData()
        {
            // Check network connection
            if (Utils.IsInternetConnected(this))
            {
                // When offline, no dialog is shown and the list stays empty.
                ShowProgressDialog();

                // Fetch data from server
                List<SocialObject> settingsList = await Services.FetchSocialObject
                    (Constants.FEED_URL, Constants.FEED_API_KEY, Utils.GetUserAgent(this), Constants.FEED_SUBJECT, Constants.HOME_MENU_LIST);

                // Items are copied one by one because the adapter keeps a reference to settings,
                // not to the fetched list.
                for (int i = 0; i < settingsList.Count; i++)
                {
                    SocialObject socialObj = settingsList[i];
                    settings.Add(socialObj);
                }

                adapter.NotifyDataSetChanged();
                // With no stored favourite, this picks the first downloaded team and saves it.
                adapter.SetFavoriteTeam(favoriteTeam);
                CloseProgressDialog();
            }
        }


        /// <summary>
        /// Show ProgressDialog
        /// </summary>
        public void ShowProgressDialog()
        {
            // The IsShowing check stops a visible dialog from being shown twice.
            if (!progressDialog.IsShowing)
                progressDialog.Show();
        }

        /// <summary>
        /// Close ProgressDialog
        /// </summary>
        public void CloseProgressDialog()
        {
            progressDialog.Dismiss();
        }

        protected override async void OnResume()
        {
            base.OnResume();
            await ((App)Application).OnApplicationResume();
        }

        protected override async void OnPause()
        {
            base.OnPause();
            await ((App)Application).OnApplicationPause();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // A download still running closes this dialog again, which then does nothing.
            progressDialog.Dismiss();
        }

        /// <summary>
        /// Setup the ActionBar Buttons
        /// </summary>
        void setUpActionBarButtons()
        {
            // The buttons are shown only on first run. Next starts SettingActivity without
            // finishing this screen, so Back on that screen returns here.
            if (TabGroupActivity.IsFirstTime)
            {
                btnBack.Visibility = ViewStates.Visible;
                btnNext.Visibility = ViewStates.Visible;

                btnBack.Click += (object sender, EventArgs e) => { Finish(); };

                btnNext.Click += (object sender, EventArgs e) =>
                {
                    Intent intent = new Intent(this, typeof(SettingActivity));
                    StartActivity(intent);
                };
            }
        }
    }
}
