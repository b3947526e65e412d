/*
 * Redeems a coupon code against Parse records and lengthens the free trial stored in shared
 * preferences. A button click shows a non-cancellable spinner and passes the trimmed text to
 * checkCouponCode. That method queries active Coupon_code rows and dismisses the spinner. On a
 * match it extends the trial, shows the new date and marks the coupon inactive; otherwise it shows
 * the invalid-coupon message.
 */
using System;

using Android.App;
using Android.Gms.Analytics;
using Android.OS;
using Android.Content;
using Java.IO;
using Android.Graphics;
using Android.Widget;
using Android.Views;
using Android.Util;
using Android.Text.Style;
using Android.Text;
using System.Collections.Generic;
using System.Linq;
using Android.Preferences;
using Parse;

namespace com.lorvetec.app
{
	[Activity (Label = "CouponCodeActivity")]			
	public class CouponCodeActivity : Activity
	{
		public ProgressDialog progressDialog;
		private EditText edtCouponCode;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			RequestWindowFeature(WindowFeatures.NoTitle);
			SetContentView (Resource.Layout.coupon_code_form);

			progressDialog = new ProgressDialog (this);
			progressDialog.Indeterminate = true;
			progressDialog.SetProgressStyle (ProgressDialogStyle.Spinner);
			progressDialog.SetMessage ("Loading...");
			progressDialog.SetCancelable (false);

			edtCouponCode = FindViewById<EditText> (Resource.Id.edtCouponCode);
			Button btnVerifyCouponCode = FindViewById<Button> (Resource.Id.btnVerifyCouponCode);
			// The handler does not await checkCouponCode; the spinner is dismissed inside it once
			// the query returns.
			btnVerifyCouponCode.Click += async delegate { 
				progressDialog.Show();
				checkCouponCode(edtCouponCode.Text.Trim());
			};
		}

		void showMessage(int extraPeriod) {
			AlertDialog.Builder alert = new AlertDialog.Builder(this);
			// An extraPeriod of 0 is how checkCouponCode signals that no coupon matched; OK then
			// clears the field, while OK after a success closes the activity.
			if (extraPeriod == 0) {
				alert.SetMessage (GetString (Resource.String.coupon_invalid));
				alert.SetPositiveButton ("OK", (senderAlert, args) => {
					edtCouponCode.Text = "";
				}).Create ().Show ();
			} else {
				alert.SetMessage (GetString (Resource.String.coupon_calid) + " " + TabGroupActivity.trialExpiredDate.AddDays(extraPeriod).ToString ("MMMMM dd, yyyy"));
				alert.SetPositiveButton ("OK", (senderAlert, args) => {
					Finish();
				}).Create ().Show ();
			}
		}

		async void checkCouponCode(string code) {
			var query = ParseObject.GetQuery ("Coupon_code").WhereEqualTo ("codeValue", code).WhereEqualTo("active", true);
			IEnumerable<ParseObject> list = await query.FindAsync ();
			progressDialog.Dismiss();
			// Only the first active match is used, and deactivating it afterwards stops the same
			// code from granting days twice; the save is not awaited by the caller.
			if (list.Count () > 0) {
				ParseObject couponCodeObject = list.First ();
				int extraPeriod = couponCodeObject.Get<int> ("extraPeriod");
				extendTrial (extraPeriod);			
				showMessage (extraPeriod);
				deactiveCouponCode (couponCodeObject);
			} else {
				showMessage (0);
			}
		}

		async void deactiveCouponCode(ParseObject couponCodeObject) {
			couponCodeObject ["active"] = false;
			await couponCodeObject.SaveAsync ();
		}

		void extendTrial(int extraPeriod) {
			ISharedPreferences mSettings = PreferenceManager.GetDefaultSharedPreferences (this);

			// The preference holds seconds since 1970-01-01; a missing key reads as 0, so the
			// extension then starts from the epoch.
			DateTime dtmDateTime = UnixTimeStampToDateTime(mSettings.GetLong("free_trial_expiry_date", 0));
			dtmDateTime = dtmDateTime.AddDays (extraPeriod);
			ISharedPreferencesEditor editor = mSettings.Edit();
			editor.PutLong("free_trial_expiry_date", (long)(dtmDateTime - new DateTime(1970, 1, 1)).TotalSeconds);
			editor.Apply();

		}

		public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
		{
			// Unix timestamp is seconds past epoch
			System.DateTime dtDateTime = new DateTime(1970,1,1,0,0,0,0,System.DateTimeKind.Utc);
			// Example: 86400 gives 2 January 1970 00:00 UTC, which is then converted to the
			// device's local time zone.
			dtDateTime = dtDateTime.AddSeconds( unixTimeStamp ).ToLocalTime();
			return dtDateTime;
		}
	}
}
