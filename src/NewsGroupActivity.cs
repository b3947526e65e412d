/*
 * Hosts a stack of child screens inside one tab through an ActivityGroup, starting with
 * NewsActivity, and shows only the top child's window. StartChildActivity pushes an id onto
 * _idList and swaps in that child's window. Back, handled on key release, destroys the top child
 * and restarts the one below it with its stored intent. The tab host's title is set to "News" on
 * create and on resume.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using LorveTec.Core;
using Android.Graphics;
using Android.Content.Res;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V4.App;
using com.lorvetec.app;
using Android.Content.PM;
using Java.Lang;
using PullToRefresharp.Android;
using PullToRefresharp.Android.Views;
using Android.Text;
using Android.Text.Method;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Xamarin.Facebook;
using Xamarin.Facebook.Share.Widget;
using Xamarin.Facebook.Share.Model;
using Xamarin.Facebook.Ads;
using Java.Util;


namespace com.lorvetec.app
{
    [Activity(Label = "NewsGroupActivity", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class NewsGroupActivity : ActivityGroup
    {
        public TabGroupActivity parent;

        /// <summary>
        /// Ids of started children in order; the last entry is the child on screen.
        /// </summary>
        private List<string> _idList;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            parent = (TabGroupActivity)Parent;
            parent.setCustomTitle("News");
            _idList = new List<string>();
            StartChildActivity("news", new Intent(this, typeof(NewsActivity)));
        }

        protected override void OnResume()
        {
            base.OnResume();
            parent.setCustomTitle("News");
        }

        public void StartChildActivity(string id, Intent intent)
        {
            intent.AddFlags(ActivityFlags.ClearTop);

            Window window = LocalActivityManager.StartActivity(id, intent);
            // When no window is returned, the id is not pushed and the shown content stays the
            // same.
            if (window != null)
            {
                _idList.Add(id);
                SetContentView(window.DecorView);
            }
        }

        public override void FinishActivityFromChild(Activity child, int requestCode)
        {
            LocalActivityManager manager = LocalActivityManager;
            int index = _idList.Count-1;

            // With fewer than two children there is nothing to return to, so the whole group
            // finishes.
            if (index < 1)
            {
                Finish();
                return;
            }

            manager.DestroyActivity(_idList[index], true);
            _idList.RemoveAt(index);
            index--;
            string lastId = _idList[index];

            // The child below is started again with its own stored intent to get its window back.
            // For example, ["news", "news detail"] becomes ["news"], and news is shown.
            Intent lastIntent = manager.GetActivity(lastId).Intent;
            Window newWindow = manager.StartActivity(lastId, lastIntent);
            SetContentView(newWindow.DecorView);
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // Back is swallowed on key down so that it acts only once, on key up.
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

        public override  void OnBackPressed() 
        {
            int index = _idList.Count;
            // With only the root child, back does nothing and the group stays open.
            if (index > 1)
            {
                Activity current = LocalActivityManager.GetActivity(_idList[index - 1]);
                FinishActivityFromChild(current, 0);
            }
        }
    }
}
