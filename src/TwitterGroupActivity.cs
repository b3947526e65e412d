/*
 * Hosts the Twitter tab's screens as a stack of child activities inside an ActivityGroup, with
 * _idList recording child ids in start order. StartChildActivity launches a child through
 * LocalActivityManager and shows its window. Back, whether from the key or from a child, destroys
 * the top child and restarts the one below. The group finishes when only the first child remains.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Parse;
using HockeyApp.Android;
using Android.Content.PM;

namespace com.lorvetec.app
{
    [Activity(Label = "TwitterGroupActivity", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
	public class TwitterGroupActivity : ActivityGroup
	{
		public TabGroupActivity parent;

       
		/// <summary>
		/// Ids can repeat, since each StartChildActivity call appends its id.
		/// </summary>
		private List<string> _idList;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			// call the activity via the Activity Manager
			parent = (TabGroupActivity)this.Parent;
			parent.setCustomTitle ("Twitter");
			_idList = new List<string>();
			StartChildActivity("first", new Intent(this, typeof(TwitterActivity)));
		}

		protected override void OnResume()
		{
			base.OnResume();
			parent.setCustomTitle ("Twitter");
		}

		public void StartChildActivity(String id, Intent intent){
			intent.AddFlags(ActivityFlags.ClearTop);

			Window window = LocalActivityManager.StartActivity(id, intent);
			// A child whose window is null is not recorded or shown.
			if (window != null) {
				_idList.Add(id);
				SetContentView(window.DecorView);
			}
		}


		public override void FinishActivityFromChild(Activity child, int requestCode)
		{
			LocalActivityManager manager = LocalActivityManager;
			int index = _idList.Count - 1;
			// With only the root child left, back finishes the whole group.
			if (index < 1) {
				Finish();
				return;
			}

			manager.DestroyActivity(_idList[index], true);
			_idList.RemoveAt(index);
			index--;
			String id = _idList[index];

			// The child below is restarted with its own intent so that its window becomes the
			// content again.
			Intent intent = manager.GetActivity(id).Intent;
			Window window = manager.StartActivity(id, intent);
			SetContentView(window.DecorView);
		}

		public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			// Back is swallowed on key down and handled once on key up.
			if (keyCode == Keycode.Back)
			{
				return true;
			}
			return base.OnKeyDown(keyCode, e);
		}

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
			 
				int length = _idList.Count;
				if (length > 1)
				{
					Activity current = LocalActivityManager.GetActivity(_idList[length - 1]);
					FinishActivityFromChild(current, 0);
				}
        
			
		}
	}
}
