/*
 * Base activity for the screens below. Subclasses call setUpActionBar after SetContentView, so
 * their layout is loaded before it looks up the back, next and title views.
 */
using Android.App;
using Android.Content;
using Android.OS;
using com.lorvetec.app;
using Android.Widget;
using Android.Runtime;

namespace com.lorvetec.app
{
	[Activity (Label = "ABActivity")]
	public class ABActivity : Activity
	{
		
		protected ImageButton btnBack;
		protected ImageButton btnNext;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
		}

		protected void setUpActionBar(string title)
		{
			btnBack = FindViewById<ImageButton>(Resource.Id.btn_back);
			btnNext = FindViewById<ImageButton>(Resource.Id.btn_next);
			TextView tv_title = FindViewById<TextView> (Resource.Id.tv_titleActivity);
			// A layout without the title view is skipped quietly. Missing buttons leave btnBack
			// and btnNext null.
			if (tv_title != null) 
			{
				tv_title.SetText(title,TextView.BufferType.Normal);
			}
		}
	}
}
