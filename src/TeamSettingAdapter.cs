/*
 * Binds the downloaded team list to rows with a name, an avatar and a tag image that marks the
 * favourite. favoriteTeamId holds the chosen id, and favoriteTeamImageView holds the tag view
 * currently drawn as selected. This lets a click unmark the old row and mark the new one without
 * rebinding the list. Every change of choice is saved through Utils and to default shared
 * preferences under favorite_team_id and favorite_team_name. Rows are recycled through a
 * ViewHolder kept in the view's Tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Gms.Analytics;
using Android.Preferences;

using Com.Bumptech.Glide;
using Xamarin.Facebook;
using Xamarin.Facebook.Share.Widget;
using Xamarin.Facebook.Login.Widget;
using Xamarin.Facebook.Login;
using Xamarin.Facebook.Share.Model;
using LorveTec.Core;

namespace com.lorvetec.app
{
    public class TeamSettingAdapter : BaseAdapter
    {
        Activity mActivity;
        List<SocialObject> mListNewsData;

        ImageView favoriteTeamImageView;

        string favoriteTeamId;
        string lastSelectedItem;

        ISharedPreferences prefs;
        ISharedPreferencesEditor editor;

        string lastWhiteListItem;

        public void SetFavoriteTeam(string id)
        {
            // Example: with a null or empty id and the list [A, B], A becomes the favourite and is
            // saved. With an empty list, nothing changes.
            if (id != null && id.Length > 0)
            {
                favoriteTeamId = id;
            }
            else
            {
                if (mListNewsData != null && mListNewsData.Count > 0)
                {
                    favoriteTeamId = mListNewsData[0].id;
                    storeSocialObjectToPreference(favoriteTeamId);
                }
            }
        }

        public TeamSettingAdapter(Activity activty, List<SocialObject> listSettings)
        {
            prefs = PreferenceManager.GetDefaultSharedPreferences(activty);
            editor = prefs.Edit();
            mActivity = activty;
            mListNewsData = listSettings;
        }

        /// <summary>
        /// Always returns null; rows are found by position in mListNewsData instead.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override int Count
        {
            get { return mListNewsData.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            SocialObject socialObject = mListNewsData[position];

            ViewHolder holder;

            // A recycled row still has its old Click handler. It is removed here and added again
            // at the end, so one tap raises ItemClicked only once.
            if (convertView != null && convertView.Tag is ViewHolder)
            {
                holder = (ViewHolder)convertView.Tag;
                holder.container.Click -= ItemClicked;
            }
            else
            {
                convertView = mActivity.LayoutInflater.Inflate(Resource.Layout.team_setting_adapter, parent, false);

                holder = new ViewHolder();
                holder.title = convertView.FindViewById<TextView>(Resource.Id.team_setting_adapter_title);
                holder.avatar = convertView.FindViewById<ImageView>(Resource.Id.team_setting_adapter_avatar);
                holder.image = convertView.FindViewById<ImageView>(Resource.Id.team_setting_adapter_image);
                holder.container = convertView.FindViewById<LinearLayout>(Resource.Id.team_setting_adapter_container);

                convertView.Tag = holder;
            }

            // Tag chain: container.Tag holds the image view, and image.Tag holds the team id.
            // ItemClicked follows this chain back from the clicked container.
            holder.image.Tag = socialObject.id;
            holder.container.Tag = holder.image;

            holder.title.Text = WebUtility.HtmlDecode(socialObject.name);

            holder.id = socialObject.id;

            if (!string.IsNullOrEmpty(socialObject.avatar))
            {
                Glide.With(mActivity).Load(socialObject.avatar).Placeholder(Resource.Drawable.round_bg_stateful).Into(holder.avatar);
            }

            // Recycled rows are rebound as they scroll, so favoriteTeamImageView points at
            // whichever view last showed the favourite.
            if (favoriteTeamId == socialObject.id)
            {
                holder.image.SetImageResource(Resource.Drawable.selected_tag_stateful);
                favoriteTeamImageView = holder.image;
            }
            else
            {
                holder.image.SetImageResource(Resource.Drawable.normal_tag_stateful);
            }

            holder.container.Click += ItemClicked;

            return convertView;
        }

        void ItemClicked(object sender, EventArgs e)
        {
            ImageView tagImageView = (ImageView)(((LinearLayout)sender).Tag);
            string itemId = (string)tagImageView.Tag;
            // Tapping the current favourite again does nothing.
            if (favoriteTeamId != itemId)
            {
                if (favoriteTeamImageView != null)
                {
                    favoriteTeamImageView.SetImageResource(Resource.Drawable.normal_tag_stateful);
                }

                favoriteTeamId = itemId;
                tagImageView.SetImageResource(Resource.Drawable.selected_tag_stateful);
                favoriteTeamImageView = tagImageView;
                // Flags TabGroupActivity that the favourite changed.
                TabGroupActivity.favoriteTeamChanged = true;

                storeSocialObjectToPreference(favoriteTeamId);
            }
        }

        void storeSocialObjectToPreference(string id)
        {
            // Single throws InvalidOperationException when no item, or more than one item, has
            // this id. Ids must therefore be present and unique in the list.
            var item = mListNewsData.Single<SocialObject>(t => t.id == id);
            
            Utils.SetFavoriteTeamId(id);
            Utils.SetFavoriteTeamName(item.name);

            editor.PutString("favorite_team_id", id);
            editor.PutString("favorite_team_name", item.name);

            // Apply writes to disk asynchronously; the in-memory preferences update at once.
            editor.Apply();
        }
    }
}
