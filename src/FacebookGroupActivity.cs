/*
 * The Facebook tab host: it shows "Facebook" as the title and starts FacebookActivity as its first
 * screen.
 */
using System;
using Android.App;

namespace com.lorvetec.app
{
	[Activity (Label = "FacebookGroupActivity", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class FacebookGroupActivity : FeedTabGroupActivity
	{
		protected override string TabTitle
		{
			get { return "Facebook"; }
		}

		protected override Type ListActivity
		{
			get { return typeof (FacebookActivity); }
		}
	}
}
