/*
 * Static helpers shared by the activities: dp and pixel conversion, a connectivity check,
 * process-wide getters and setters for a whitelist and a favourite team, a news filter and a
 * cached user-agent string.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using System.Collections.Generic;
using System.Text;
using Java.Security;
using Android.Content.PM;
using Android.OS;
using Android.Webkit;
using LorveTec.Core;

namespace com.lorvetec.app
{
	public class Utils
	{
		private static List<string> whiteList;

		private static string favoriteTeamId;

		private static string favoriteTeamName;

		public Utils()
		{
		}

		public static int ConvertPixelsToDp(Activity activity, float pixelValue)
		{
			// The cast truncates: 75 px at density 2.0 gives 37 dp, not 38.
			return (int)(pixelValue / activity.ApplicationContext.Resources.DisplayMetrics.Density);
		}

		public static int ConvertDpToPixels(Activity activity, float dpValue) {
			return (int)(dpValue * activity.ApplicationContext.Resources.DisplayMetrics.Density);
		}

		public static bool IsInternetConnected(Activity activity)
		{
			// A null activity, or any exception while querying, counts as offline.
			if (activity != null) {
				try
				{
					ConnectivityManager cm = (ConnectivityManager) activity.GetSystemService (Context.ConnectivityService);
					NetworkInfo ni = cm.ActiveNetworkInfo;
					if (ni != null && ni.IsConnected) {
						return true;
					}
				} catch (Exception e) {
					return false;
				}
			}
			return false;
		}

		public static void SetWhiteList(List<string> pWhiteList)
		{
			whiteList = pWhiteList;
		}

		public static List<string> GetWhiteList()
		{
			return whiteList;
		}

		public static void SetFavoriteTeamId(string pFavoriteTeamId)
		{
			favoriteTeamId = pFavoriteTeamId;
		}

		public static string GetFavoriteTeamId()
		{
			return favoriteTeamId;
		}

		public static void SetFavoriteTeamName(string pFavoriteTeamName)
		{
			favoriteTeamName = pFavoriteTeamName;
		}

		public static string GetFavoriteTeamName()
		{
			return favoriteTeamName;
		}

		public static bool IsNewsHome(News news)
		{
			// A news item counts only if it has an image type and its socialobject_id is in the
			// whitelist; while no whitelist is set, nothing counts.
			return news != null 
				&& news.image_type != null		
				&& whiteList != null 
				&& whiteList.Contains(news.socialobject_id);
		}

		private static string User_Agent;
		public static string GetUserAgent(Activity activity) {

			if (User_Agent != null) {
				return User_Agent;
			}

			try
			{
				string AppName = activity.GetString(Resource.String.app_name);
				string VersionName = activity.PackageManager.GetPackageInfo(activity.PackageName, 0).VersionName;
				int VersionCode = activity.PackageManager.GetPackageInfo(activity.PackageName, 0).VersionCode;

				string OsVersion = Build.VERSION.Release;

				string Model =  Build.Model;

				// Built once and cached, shaped like "App/1.2#12 (Android 9; Model)"; a failure
				// returns an empty string without caching it, so the next call tries again.
				User_Agent =  string.Format ("{0}/{1}#{2} (Android {3}; {4})", AppName, VersionName, VersionCode, OsVersion, Model);

				return User_Agent;
			} catch (Exception e) {
				return string.Empty;
			}
		}
	}
}
