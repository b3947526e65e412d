/*
 * Renders each SocialObject row with its decoded name, an avatar loaded by Glide and a checkbox
 * image. Tapping a row toggles that id in the shared white list. The list is then saved through
 * Utils.SetWhiteList and as the "whiteList" string set in default SharedPreferences. The last
 * remaining selected id cannot be unchecked and shows the checkbox_last_on image.
 */
namespace com.lorvetec.app
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Net;

	using Java.Security;

	using Android.App;
	using Android.Content;
	using Android.Preferences;
	using Android.Text;
	using Android.Views;
	using Android.Widget;
	using Com.Bumptech.Glide;

	using LorveTec.Core;

	public class SettingAdapter : BaseAdapter
	{
		Activity mActivity;
		ArrayList mListNewsData;
		List<string> whiteList;
		
		public void SetWhiteList(List<string> whiteList)
		{
			this.whiteList = whiteList;
			// lastSelectedItem is assigned only here, from a one-entry list. GetView uses it to
			// mark that sole item.
			if (this.whiteList.Count == 1)
			{
				lastSelectedItem = this.whiteList[0];
			}
		}
		
		string lastSelectedItem;
		ISharedPreferences prefs;
		ISharedPreferencesEditor editor;

		public SettingAdapter(Activity activty, ArrayList listSettings)
		{
			prefs = PreferenceManager.GetDefaultSharedPreferences(activty);
			editor = prefs.Edit();

			mActivity = activty;
			mListNewsData = listSettings;
		}

		public override int Count
		{
			get { return mListNewsData.Count; }
		}

		public override Java.Lang.Object GetItem(int position)
		{
			// Returns null; rows read mListNewsData directly by position.
			return null;
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		string lastWhiteListItem;

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var current = (SocialObject)mListNewsData[position];
			ViewHolder holder;

			// A recycled row already has ItemClicked attached. It is removed here and re-added
			// below so one tap fires the handler once.
			if (convertView != null && convertView.Tag is ViewHolder)
			{
				holder = (ViewHolder)convertView.Tag;
				holder.container.Click -= ItemClicked;
			}
			else
			{
				convertView = mActivity.LayoutInflater.Inflate(Resource.Layout.settings_listitem, parent, false);

				holder = new ViewHolder();
				holder.title = convertView.FindViewById<TextView>(Resource.Id.name);
				holder.avatar = convertView.FindViewById<ImageView>(Resource.Id.avatar);
				holder.image = convertView.FindViewById<ImageView>(Resource.Id.image);
				holder.container = convertView.FindViewById<LinearLayout>(Resource.Id.container);

				convertView.Tag = holder;
			}

			// The image's Tag holds the row id and the container's Tag holds the image.
			// ItemClicked follows that chain from the tapped container back to the id.
			holder.image.Tag = current.id;
			holder.container.Tag = holder.image;

			string name = WebUtility.HtmlDecode(current.name);

			holder.title.Text = name;
			holder.id = current.id;

			if (!string.IsNullOrEmpty(current.avatar))
			{
				Glide.With(mActivity).Load(current.avatar).Placeholder(Resource.Drawable.placeholder_small).Into(holder.avatar);
			}
			else
			{
				holder.avatar.SetImageDrawable(null);
			}

			if (whiteList != null)
			{
				if (whiteList.Contains(current.id))
				{
					holder.image.SetImageResource(Resource.Drawable.checkbox_on);
				}
				else
				{
					holder.image.SetImageResource(Resource.Drawable.checkbox_off);
				}

				// Overrides the plain on image for the single selected entry.
				if ((whiteList.Count == 1) && (lastSelectedItem == current.id))
				{
					holder.image.SetImageResource(Resource.Drawable.checkbox_last_on);
				}
			}

			holder.container.Click += ItemClicked;

        	return convertView;
		}

		private void ItemClicked(object sender, System.EventArgs e)
		{
			var image = (ImageView)((LinearLayout)sender).Tag;

			string itemId = (string) image.Tag;

			// With ["a","b"], tapping "a" removes it. Tapping "b" then leaves ["b"] in place and
			// shows checkbox_last_on. Tapping an unlisted "c" adds it.
			if (whiteList.Contains(itemId))
			{
				if (whiteList.Count == 1)
				{
					lastWhiteListItem = whiteList[0];
					image.SetImageResource(Resource.Drawable.checkbox_last_on);
				}
				else
				{
					lastWhiteListItem = null;
					image.SetImageResource(Resource.Drawable.checkbox_off);
					whiteList.Remove(itemId);
				}
			}
			else
			{
				whiteList.Add(itemId);
				lastWhiteListItem = null;
				image.SetImageResource(Resource.Drawable.checkbox_on);
			}

			Utils.SetWhiteList(whiteList);
			// Signals TabGroupActivity that the selection changed.
			TabGroupActivity.whiteListChanged = true;

			HashSet<string> storedWhiteList = new HashSet<string>();
			// When one item remains, it is saved again alone and stored as a one-entry set.
			// Otherwise every current id is stored.
			if (lastWhiteListItem != null)
			{
				List<string> lastItemOnly = new List<string>();
				lastItemOnly.Add(lastWhiteListItem);
				Utils.SetWhiteList(lastItemOnly);
				storedWhiteList.Add(lastWhiteListItem);
			}
			else
			{
				foreach (string id in whiteList)
				{
					storedWhiteList.Add(id);
				}
			}

			// Apply writes the set to disk in the background.
			editor.PutStringSet("whiteList", storedWhiteList);
			editor.Apply();
			
		}
	}
}
