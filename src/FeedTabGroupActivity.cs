/*
 * Hosts a stack of child activities inside one tab using LocalActivityManager. The first child is
 * the tab's list, and each child started later is pushed by id and shown as this activity's
 * content. Back pops the top child and restarts the one below, but it never removes the first. The
 * tab title is set on the parent on create and on every resume.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

namespace com.lorvetec.app
{
	/// <summary>
	/// A tab that hosts one list activity, built as InstagramGroupActivity: the tab's title shows
	/// while it is on top.
	/// </summary>
	public abstract class FeedTabGroupActivity : ActivityGroup
	{
		protected abstract string TabTitle { get; }

		protected abstract Type ListActivity { get; }

		public TabGroupActivity parent;
		/// <summary>
		/// Ids of started children, oldest first; the last one is on screen.
		/// </summary>
		private List<string> _idList;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			// Requires the parent to be a TabGroupActivity; the cast throws otherwise.
			parent = (TabGroupActivity) Parent;
			parent.setCustomTitle (TabTitle);

			_idList = new List<String>();
			// The list runs under the id "first".
			StartChildActivity ("first", new Intent (this, ListActivity));
		}

		protected override void OnResume() {
			base.OnResume ();
			parent.setCustomTitle (TabTitle);
		}

		public void StartChildActivity (string id, Intent intent)
		{
			intent.AddFlags (ActivityFlags.ClearTop); //Bring already opened Activity of same type to Front 

			Window window = LocalActivityManager.StartActivity (id, intent);
			// A child that gives no window is neither pushed nor shown.
			if (window != null) {
				_idList.Add (id);
				SetContentView (window.DecorView);
			}
		}

		/// <summary>
		/// With one child or none left, the group finishes instead. requestCode is not used.
		/// </summary>
		public override void FinishActivityFromChild (Activity child, int requestCode) {
			LocalActivityManager manager = LocalActivityManager;
			int index = _idList.Count - 1;
			if (index < 1) {
				Finish ();
				return;
			}
			manager.DestroyActivity (_idList[index], true);
			_idList.RemoveAt(index);
			index--;
			String lastId = _idList[index];
			// The lower child is started again with its own intent to get its window back.
			Intent lastIntent = manager.GetActivity (lastId).Intent;
			Window newWindow = manager.StartActivity(lastId, lastIntent);
			SetContentView (newWindow.DecorView);
		}

		public override bool OnKeyDown (Keycode keyCode, KeyEvent e) {
			if (keyCode == Keycode.Back) {
				// Back is consumed on key down and handled on key up.
				return true;
			}
			return base.OnKeyDown (keyCode, e);
		}

		public override bool OnKeyUp (Keycode keyCode, KeyEvent e) {
			if (keyCode == Keycode.Back) {
				//back key pressed
				OnBackPressed ();
				return true;
			}
			return base.OnKeyUp (keyCode, e);
		}

		public override void OnBackPressed() {
			int length = _idList.Count;
			if (length > 1) {
				Activity current = LocalActivityManager.GetActivity(_idList[length - 1]);
				FinishActivityFromChild(current, 0);
			}
		}
	}
}
