/*
 * Lists social objects that the user can tick in or out of a white list. SettingAdapter is bound
 * to the empty settings list first. LoadData then fetches objects when online, appends them to
 * that same list and notifies the adapter. Back and Next navigation depend on
 * TabGroupActivity.IsFirstTime.
 */
namespace com.lorvetec.app
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	using Android.App;
	using Android.Content;
	using Android.Content.PM;
	using Android.OS;
	using Android.Views;
	using Android.Widget;

	using LorveTec.Core;

	[Activity(Label = "SettingActivity", Theme = "@style/Theme.Rightnow", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
	public class SettingActivity : ABActivity
	{
		ListView listView;
		/// <summary>
		/// The adapter keeps a reference to this list and reads its rows from it, so appends made
		/// here show after NotifyDataSetChanged.
		/// </summary>
		ArrayList settings = new ArrayList();
		
		private ProgressDialog progressDialog;
		SettingAdapter adapter;
		List<string> whiteList;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			whiteList = Utils.GetWhiteList();

			this.SetContentView(Resource.Layout.setting);
			
			setUpActionBar(this.Resources.GetString(Resource.String.header_settings));
			setUpActionBarButtons();

			progressDialog = new ProgressDialog(this);
			progressDialog.Indeterminate = false;
			progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
			progressDialog.SetMessage("Loading...");
			progressDialog.SetCancelable(false);

			listView = this.FindViewById<ListView>(Resource.Id.listView);
			adapter = new SettingAdapter(this, settings);
			adapter.SetWhiteList(whiteList);

			listView.Adapter = adapter;

			LoadData();
		}

		public override void OnBackPressed()
		{
			base.OnBackPressed();
			
			// base.OnBackPressed finishes this screen first. The chosen screen is then started
			// with ClearTop.
			StartTabGroupActivity();
		}

		private void StartTabGroupActivity()
		{
			if (TabGroupActivity.IsFirstTime)
			{
				var intent = new Intent(this, typeof(TeamSettingActivity));
				intent.AddFlags(ActivityFlags.ClearTop);
				StartActivity(intent);
			}
			else
			{
				var intent = new Intent(this, typeof (TabGroupActivity));
				intent.AddFlags(ActivityFlags.ClearTop);
				StartActivity(intent);
			}
			
		}

		private async void LoadData()
		{
			// Offline, nothing is fetched, no dialog appears and the list stays empty.
			if (Utils.IsInternetConnected(this))
			{
				ShowProgressDialog();

				List<SocialObject> socialObjects = await LorveTec.Core.Services.FetchSocialObject(Constants.FEED_URL, Constants.FEED_API_KEY, Utils.GetUserAgent(this), Constants.FEED_SUBJECT, Constants.SETTINGS_API_CALL);

				foreach (SocialObject socialObject in socialObjects)
				{
					settings.Add(socialObject);
				}

				// Needed after appending so the ListView rereads Count and rebuilds its rows.
				adapter.NotifyDataSetChanged();

				CloseProgressDialog();
			}
		}

		public void ShowProgressDialog()
		{
			// Skips Show when the dialog is already visible.
			if (!progressDialog.IsShowing)
			{
				progressDialog.Show();
			}
		}

		public void CloseProgressDialog()
		{
			progressDialog.Dismiss();

		}
		
		protected override async void OnResume()
		{
			base.OnResume();
			await ((App)this.Application).OnApplicationResume();
		}

		protected override async void OnPause()
		{
			base.OnPause();
			await ((App)this.Application).OnApplicationPause();
		}

		private void setUpActionBarButtons()
		{
			if (TabGroupActivity.IsFirstTime)
			{
				btnBack.Visibility = ViewStates.Visible;
				btnNext.Visibility = ViewStates.Visible;

				btnBack.Click += (sender, e) =>
				{
					Finish();
				};

				btnNext.Click += (sender, e) =>
				{
					// Clearing the flag ends first-time setup, so later back presses here go to
					// TabGroupActivity.
					TabGroupActivity.IsFirstTime = false;
					var intent = new Intent(this, typeof(TabGroupActivity));
					intent.AddFlags(ActivityFlags.ClearTop);
					StartActivity(intent);					
				};
			}
		}

	}
}
