/*
 * Login screen offering username and password login against Parse, or Facebook login that is then
 * linked into Parse and filled in with profile fields from the Graph API. Both paths end by
 * raising the static LoginFinished event with this activity as context. A signup finished in
 * RegisterActivity also raises LoginFinished when it was started from here, and then opens a
 * settings screen. OnCreate runs LoadConfiguration before any Facebook login can finish, because
 * the Graph callback uses the name fields it fills to pick Parse column names.
 */
using System;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Parse;
using Org.Json;
using Java.Util;

using System.Xml;
using System.IO;

using Xamarin.Facebook;

using Xamarin.Facebook.Login.Widget;
using Android.Content.PM;

namespace com.lorvetec.app
{
	[Activity (Label = "LoginActivity", Theme = "@style/Theme.Ixberia", ConfigurationChanges=Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait)]
	public class LoginActivity : ABActivity
	{
		/// <summary>
		/// Static, so it is shared across activity instances. It is raised with a null sender, and
		/// the empty delegate lets it be invoked without a null check.
		/// </summary>
		public static event EventHandler LoginFinished = delegate { };

		Button btnCreateAccount;
		Button btnLogin;

		public ProgressDialog progressDialog;

		ICallbackManager callbackManager;
		private Activity mContext;
		/// <summary>
		/// Filled by LoadConfiguration. Their mappingParse values name the Parse user keys for the
		/// Facebook first and last names.
		/// </summary>
		private Field firstNameConfig;
		private Field lastNameConfig;
        protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.Login);

			setUpActionBar(Resources.GetString(Resource.String.login));
			setUpActionBarButtons();

			mContext = this;

			LoadConfiguration ();

			progressDialog = new ProgressDialog (mContext);
			progressDialog.Indeterminate = true;
			progressDialog.SetProgressStyle (ProgressDialogStyle.Spinner);
			progressDialog.SetMessage ("Loading...");
			// Not cancelable by the user. Only the success and error paths below hide it.
			progressDialog.SetCancelable (false);

			btnCreateAccount = FindViewById<Button>(Resource.Id.btn_create_account);
			btnCreateAccount.Click += (sender, e) => {
				GoToCreateAccount();
			};

			EditText txt_user_name = FindViewById<EditText>(Resource.Id.txt_user_name);
			EditText txt_password = FindViewById<EditText>(Resource.Id.txt_password);

			btnLogin = FindViewById<Button>(Resource.Id.btn_login);
			btnLogin.Click += async (object sender, EventArgs e) => {

				try{
					// Empty fields stop the login before the connectivity check. Later the user
					// name is trimmed, but the password is sent exactly as typed.
					if(string.IsNullOrEmpty(txt_user_name.Text)||string.IsNullOrEmpty(txt_password.Text))
					{
						Toast.MakeText(this, "Please enter all details to login.", ToastLength.Long).Show();
						return;
					}

					if(!Utils.IsInternetConnected(this))
					{
						var message = "Please check that you have an internet connection and try again.";

						Toast.MakeText (this, string.Format("{0}: {1}", GetString(Resource.String.error), message), ToastLength.Long).Show ();
						return;
					}

					progressDialog.Show();
					// A rejected login throws, so LoginFinished is raised only after LogInAsync
					// succeeds.
					await ParseUser.LogInAsync (txt_user_name.Text.Trim(), txt_password.Text);
					LoginFinishedEventArgs args = new LoginFinishedEventArgs(true, mContext);
					progressDialog.Hide();
					LoginFinished(null, args);
				}catch(ParseException ex){
					progressDialog.Hide();
					// The ParseException text is shown to the user as it arrives.
					var message = ex.Message;
					Toast.MakeText (this, string.Format("{0}: {1}", GetString(Resource.String.error), message), ToastLength.Long).Show ();
					System.Console.WriteLine (string.Format("{0}: {1}", GetString(Resource.String.error), message));
				}catch(Exception ex) {

					System.Console.WriteLine (string.Format("{0}: {1}", GetString(Resource.String.error), ex.Message));
					progressDialog.Hide();

					var message = "Unable to logon due to an error, please try again later.";
					// Connectivity is checked again, so a connection lost during the call gets the
					// more specific message.
					if(!Utils.IsInternetConnected(this))
					{
						message = "Please check that you have an internet connection and try again.";
					}
					Toast.MakeText (this, string.Format("{0}: {1}", GetString(Resource.String.error), message), ToastLength.Long).Show ();
				}
			};

			callbackManager = CallbackManagerFactory.Create ();



			// Maps the three Facebook outcomes to lambdas. Only success continues, into
			// LoginToParse.
			FacebookCallback<Xamarin.Facebook.Login.LoginResult> callback = new FacebookCallback<Xamarin.Facebook.Login.LoginResult> {
				HandleSuccess = loginResult => {
					LoginToParse (loginResult);
				},
				HandleCancel = () => {
					System.Console.WriteLine (GetString(Resource.String.cancel));
				},
				HandleError = loginError => {
					Toast.MakeText(this, string.Format("{0}: {1}", GetString(Resource.String.error), loginError.Message), ToastLength.Long).Show();
					System.Console.WriteLine (string.Format("{0}: {1}", GetString(Resource.String.error), loginError.Message));
				}
			};

			// The event is static, so OnDestroy removes this handler; otherwise the event would
			// keep a reference to the destroyed activity.
			RegisterActivity.SignupFinished += OnSignupFinished;

			LoginButton fbLoginBtn = FindViewById<LoginButton> (Resource.Id.btn_fbLogin);
            // The email permission lets the Graph request in LoginToParse read the email field.
            fbLoginBtn.SetReadPermissions("public_profile", "email");

            fbLoginBtn.RegisterCallback(callbackManager, callback);
		}

		private void LoadConfiguration()
		{
			string configXml;
			using (StreamReader sr = new StreamReader(Resources.OpenRawResource(Resource.Raw.config)))
			{
				configXml = sr.ReadToEnd();
			}
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(configXml);
			// Reaches the field list by fixed child positions, so reordering the raw config
			// resource changes which nodes are read. Nodes 4 and 6 hold the keys, and nodes 5 and
			// 7 hold the settings for first and last name.
			XmlNodeList nodes = doc.ChildNodes[0].ChildNodes[1].ChildNodes[1].ChildNodes[3].ChildNodes;

			var firstNameKey = nodes[4].InnerText;
			firstNameConfig = configField(firstNameKey, nodes[5]);
			var lastNameKey = nodes[6].InnerText;
			lastNameConfig = configField(lastNameKey, nodes[7]);
		}

		/// <summary>
		/// Reads a settings node by position. Children 1, 3 and 5 give the flags through their
		/// element names, and bool.Parse throws unless each name is "true" or "false" in any letter
		/// case. Child 7 holds the Parse mapping at its child 1 and the Facebook mapping at its
		/// child 3.
		/// </summary>
		private Field configField(string key, XmlNode node)
		{
			return new Field()
			{
				key = key,
				hasUI = bool.Parse(node.ChildNodes[1].Name),
				capture = bool.Parse(node.ChildNodes[3].Name),
				mandatory = bool.Parse(node.ChildNodes[5].Name),
				mappingParse = node.ChildNodes[7].ChildNodes[1].InnerText,
				mappingFacebook = node.ChildNodes[7].ChildNodes[3].InnerText
			};
		}

		protected override async void OnResume ()
		{
			base.OnResume ();

			await ((App) this.Application).OnApplicationResume ();
		}

		protected override async void OnPause ()
		{
			base.OnPause ();

			await ((App) this.Application).OnApplicationPause ();
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy ();
			RegisterActivity.SignupFinished -= OnSignupFinished;
		}

		/// <summary>
		/// Turns the Java Graph callback interface into a .NET event. The Java.Lang.Object base
		/// lets an instance be handed to GraphRequest.
		/// </summary>
		private class GraphCallback : Java.Lang.Object, GraphRequest.ICallback
		{
			public event EventHandler<GraphResponseEventArgs> RequestCompleted = delegate{};

			public void OnCompleted(GraphResponse reponse)
			{
				RequestCompleted (this, new GraphResponseEventArgs (reponse));
			}
		}

		public class GraphResponseEventArgs : EventArgs
		{
			private GraphResponse _response;

			public GraphResponseEventArgs(GraphResponse response)
			{
				_response = response;
			}

			public GraphResponse Response 
			{
				get { return _response; }
			}
		}

		private async void LoginToParse(Xamarin.Facebook.Login.LoginResult loginResult)
		{
			// Does nothing unless the Facebook SDK holds a current token. The user id and token
			// sent to Parse come from loginResult itself.
			if (AccessToken.CurrentAccessToken != null) {
				
				System.Console.WriteLine ("Starting login to parse");
				progressDialog.Show ();
				try {
					// Links the Parse session to the Facebook user, with an expiry two months from
					// local now. If this fails, the flow stops before any Graph request.
					await ParseFacebookUtils.LogInAsync (loginResult.AccessToken.UserId, 
						loginResult.AccessToken.Token, DateTime.Now.AddMonths(2));
				} catch (Exception) {
					progressDialog.Hide ();
					Toast.MakeText (this, string.Format("{0}: {1}", GetString(Resource.String.error), "Unable to logon due to an error, please try again later."), ToastLength.Long).Show ();
					return;
				}

				var parameters = new Bundle ();
				// age_range comes back as an object that may hold min, max or both.
				parameters.PutString ("fields", "id,name,age_range,email,first_name,last_name");
				GraphCallback fbAgeRangeCallback = new GraphCallback ();
				fbAgeRangeCallback.RequestCompleted += async (sender, e) => {
					System.Console.WriteLine ("Getting age Range from Facebook");
					var response = e.Response;
					if (response.Error == null) {
						JSONObject responseObj = response.JSONObject;
						if (responseObj.Has ("email")) {
							// Each profile value is copied only if present. The email always goes
							// under "email", while the names go under the keys taken from the
							// config.
							ParseUser.CurrentUser ["email"] = responseObj.Get ("email").ToString ();
						}
						if (responseObj.Has ("first_name")) {
							ParseUser.CurrentUser [firstNameConfig.mappingParse] = responseObj.Get ("first_name").ToString ();
						}
						if (responseObj.Has ("last_name")) {
							ParseUser.CurrentUser [lastNameConfig.mappingParse] = responseObj.Get ("last_name").ToString ();
						}
						// OptJSONObject gives null when age_range is absent, and then the age keys
						// are skipped. For example, {"min":21} sets ageFrom to "21" and leaves
						// ageTo unchanged.
						JSONObject obj = responseObj.OptJSONObject ("age_range"); 
						if (obj != null) {
							
							if (obj.Has ("min")) {
								ParseUser.CurrentUser ["ageFrom"] = obj.Get ("min").ToString ();
							} 
							if (obj.Has ("max")) {
								ParseUser.CurrentUser ["ageTo"] = obj.Get ("max").ToString ();
							}
						}
						// A failed save is only logged, and login still finishes as a success.
						progressDialog.Hide ();
						try {
							await ParseUser.CurrentUser.SaveAsync ();
						} catch (Exception ex) {
							System.Console.WriteLine (ex.Message);
						}
						LoginFinishedEventArgs args = new LoginFinishedEventArgs (true, mContext);
						LoginFinished (null, args);

					} else {
						// Logged in to Parse already; only the profile details are missing.
						progressDialog.Hide ();
						LoginFinished (null, new LoginFinishedEventArgs (true, mContext));
					}
				};

				// The request is started without waiting. LoginToParse returns at once, and the
				// result arrives through RequestCompleted.
				new GraphRequest (
					AccessToken.CurrentAccessToken,
					"/me",
					parameters,
					HttpMethod.Get,
					fbAgeRangeCallback).ExecuteAsync ();
			}
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult (requestCode, resultCode, data);

			// The Facebook LoginButton callback fires only after the result is passed on to
			// callbackManager.
			callbackManager.OnActivityResult (requestCode, (int)resultCode, data);
		}

		private void GoToCreateAccount()
		{
			Intent intent = new Intent (this, typeof(RegisterActivity));
			intent.PutExtra ("CALL_FROM_LOGIN", true);
			StartActivity(intent);
			OverridePendingTransition(Resource.Animation.slide_right_in, Resource.Animation.slide_right_out);

		}

		/// <summary>
		/// Casts the args to SignupFinishedEventArgs. CallFromLogin decides whether LoginFinished
		/// is raised, and the settings screen opens in either case.
		/// </summary>
		private void OnSignupFinished(object sender, EventArgs eArgs)
		{

			System.Console.WriteLine ("Signup finished handle in Login");
			SignupFinishedEventArgs args = (eArgs as SignupFinishedEventArgs);
			if (args.CallFromLogin) {
				LoginFinishedEventArgs loginArgs = new LoginFinishedEventArgs(true, mContext);
				LoginFinished(null, loginArgs);
			}
			StartSettingActivity ();
		}

		private void StartSettingActivity()
		{
			// ClearTop brings an existing settings activity forward and finishes the activities
			// above it.
			if (Constants.ENABLE_HOME_MENU) 
			{
				Intent intentTeamSetting = new Intent (this, typeof(TeamSettingActivity));
				intentTeamSetting.AddFlags(ActivityFlags.ClearTop);
				StartActivity(intentTeamSetting);
			}
			else 
			{
				Intent intentSetting = new Intent (this, typeof(SettingActivity));
				intentSetting.AddFlags(ActivityFlags.ClearTop);
				StartActivity(intentSetting);
			}
		}


		private void setUpActionBarButtons()
		{
			// Only on first run is back hidden and next shown, leading straight to settings. This
			// uses the buttons that setUpActionBar assigned.
			if (TabGroupActivity.IsFirstTime) 
			{
				btnBack.Visibility = ViewStates.Gone;
				btnNext.Visibility = ViewStates.Visible;
				btnNext.Click += (sender, e) =>
				{
					StartSettingActivity();
				};
			}
		}

	}

	/// <summary>
	/// Wraps the three IFacebookCallback methods in settable delegates, and unset handlers are
	/// skipped. OnSuccess converts the Java result with JavaCast to TResult.
	/// </summary>
	class FacebookCallback<TResult> : Java.Lang.Object, IFacebookCallback where TResult : Java.Lang.Object
	{
		public Action HandleCancel { get; set; }
		public Action<FacebookException> HandleError { get; set; }
		public Action<TResult> HandleSuccess { get; set; }

		public void OnCancel()
		{
			// Copied to a local first, so the delegate cannot change between the null check and
			// the call.
			var c = HandleCancel;
			if (c != null)
				c();
		}

		public void OnError(FacebookException error)
		{
			var c = HandleError;
			if (c != null)
				c(error);
		}

		public void OnSuccess(Java.Lang.Object result)
		{
			var c = HandleSuccess;
			if (c != null)
				c(result.JavaCast<TResult>());
		}
	}
}
