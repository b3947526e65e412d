/*
 * Names the video tab and tells FeedTabGroupActivity to run VideoActivity as the screen inside it.
 */
using System;
using Android.App;

namespace com.lorvetec.app
{
	[Activity (Label = "VideoGroupActivity", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class VideoGroupActivity : FeedTabGroupActivity
	{
		protected override string TabTitle
		{
			get { return "Video"; }
		}

		protected override Type ListActivity
		{
			get { return typeof (VideoActivity); }
		}
	}
}
