/*
 * Builds the account sign-up screen with two paths, and both end by raising the static
 * SignupFinished event with this activity as context. The email path validates form fields against
 * rules that LoadConfiguration reads from the raw config XML. It then checks that the username is
 * free and calls ParseUser.SignUpAsync. The Facebook path routes login results through
 * callbackManager to LoginToParse, which logs in to Parse with the Facebook token and copies
 * profile fields from a Graph /me request onto the current user. Both paths share progressDialog.
 */
namespace com.lorvetec.app
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Net.Mail;
	using System.Text;
	using System.Xml;

	using Android.App;
	using Android.Content;
	using Android.OS;
	using Android.Views;
	using Android.Widget;
	using Android.Content.PM;

	using Parse;

	using Xamarin.Facebook.Login.Widget;
	using Xamarin.Facebook;
	using Xamarin.Facebook.Login;

	[Activity(Label = "RegisterActivity", Theme = "@style/Theme.Rightnow", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
	public class RegisterActivity : ABActivity
	{
		/// <summary>
		/// This id is passed to ShowDialog and matched in OnCreateDialog to build the date picker.
		/// </summary>
		private const int DATE_PICKER_DIALOG = 1;
		public ProgressDialog progressDialog;
		
		ICallbackManager callbackManager;
		bool call_from_login;
		/// <summary>
		/// The event is static, so its subscribers are not tied to one activity instance. The empty
		/// delegate lets it be raised without a null check.
		/// </summary>
		public static event EventHandler SignupFinished = delegate {};

		private Activity mContext;
		private EditText txt_dob;
		private DateTime _dob;

		/// <summary>
		/// Per-field rules from the config. hasUI hides the input and mandatory drives validation.
		/// capture together with mappingParse decides which ParseUser column is written.
		/// </summary>
		private Field firstNameConfig;
		private Field lastNameConfig;
		private Field dobConfig;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			this.SetContentView(Resource.Layout.register);

			setUpActionBar(this.Resources.GetString(Resource.String.create_account_title));
			setUpActionBarButtons();

			// This must run before the hasUI checks below, which dereference the three Field
			// objects it fills.
			LoadConfiguration();

			mContext = this;
			progressDialog = new ProgressDialog(this);
			progressDialog.Indeterminate = true;
			progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
			progressDialog.SetMessage("Loading...");
			// The dialog is not cancelable, so the spinner stays until code hides it on a success
			// or failure path.
			progressDialog.SetCancelable(false);

			var txt_username = FindViewById<EditText>(Resource.Id.txt_username);
			var txt_password = FindViewById<EditText>(Resource.Id.password);
			var txt_email = FindViewById<EditText>(Resource.Id.txt_email);
			var txt_firstname = FindViewById<EditText>(Resource.Id.txt_firstname);
			var txt_lastname = FindViewById<EditText>(Resource.Id.txt_lastname);
			txt_dob = FindViewById<EditText>(Resource.Id.txt_dob);

			txt_dob.Click += (sender, e) =>
			{
				ShowDialog(DATE_PICKER_DIALOG);
			};

			if (!firstNameConfig.hasUI)
			{
				txt_firstname.Visibility = ViewStates.Gone;
			}

			if (!lastNameConfig.hasUI)
			{
				txt_lastname.Visibility = ViewStates.Gone;
			}

			if (!dobConfig.hasUI)
			{
				txt_dob.Visibility = ViewStates.Gone;
			}


			var btnRegister = FindViewById<Button>(Resource.Id.btn_register);
			// The checks run in order, and each failure shows one toast and returns before the
			// dialog is shown.
			btnRegister.Click += async (sender, e) =>
			{
				StringBuilder sbMessage = new StringBuilder();
				if (!Utils.IsInternetConnected(this))
				{
					var mensaje = "Please check that you have an internet connection and try again.";
					Toast.MakeText(this, string.Format("{0}: {1}", this.GetString(Resource.String.create_account_title), mensaje), ToastLength.Long).Show();
					return;
				}

				if (string.IsNullOrEmpty(txt_password.Text))
				{
					Toast.MakeText(this, "Please enter password to register.", ToastLength.Long).Show();
					return;
				}

				if (string.IsNullOrEmpty(txt_email.Text))
				{
					Toast.MakeText(this, "Please enter email to register.", ToastLength.Long).Show();
					return;
				}

				if (string.IsNullOrEmpty(txt_firstname.Text) && firstNameConfig.mandatory)
				{
					Toast.MakeText(this, "Please enter " + firstNameConfig.key + " to register.", ToastLength.Long).Show();
					return;
				}

				// A mandatory name needs at least two characters, so "A" is rejected and "Al"
				// passes. An empty value was already caught by the check above.
				if (txt_firstname.Text.Length < 2 && firstNameConfig.mandatory)
				{
					Toast.MakeText(this, "Invalid First name.", ToastLength.Long).Show();
					return;
				}

				if (string.IsNullOrEmpty(txt_lastname.Text) && lastNameConfig.mandatory)
				{
					Toast.MakeText(this, "Please enter  " + lastNameConfig.key + " to register.", ToastLength.Long).Show();
					return;
				}

				if (txt_lastname.Text.Length < 2 && lastNameConfig.mandatory)
				{
					Toast.MakeText(this, "Invalid Last name.", ToastLength.Long).Show();
					return;
				}

				if (string.IsNullOrEmpty(txt_dob.Text) && dobConfig.mandatory)
				{
					Toast.MakeText(this, "Please enter  " + dobConfig.key + " to register.", ToastLength.Long).Show();
					return;
				}

				try
				{
					progressDialog.Show();

					try
					{
						// The address is built only to test its format. A FormatException is
						// collected in sbMessage instead of ending the handler, so an email error
						// and a taken username can be reported together.
						MailAddress address = new MailAddress(txt_email.Text);
					}
					catch (FormatException ex)
					{
						sbMessage.AppendLine("Invalid email address.");
					}

					// The trimmed name is used both for the query and as the new Username, so "
					// bob " is checked and stored as "bob".
					string username = txt_username.Text.Trim();

					// Counts users on the server with exactly this username. Any count above zero
					// blocks sign-up.
					int usersCount = (await ParseUser.Query.WhereEqualTo("username", username).FindAsync()).Count();

					if (usersCount > 0)
					{
						sbMessage.AppendLine(string.Format("The username {0} already exists.", username));
					}

					// Any collected message stops the sign-up here, after hiding the dialog, and
					// all messages appear in one toast.
					if (sbMessage.ToString() != string.Empty)
					{
						progressDialog.Hide();
						Toast.MakeText(this, sbMessage.ToString(), ToastLength.Long).Show();
						return;
					}

					var user = new ParseUser()
					{
						Username = username,
						Password = txt_password.Text,
						Email = txt_email.Text.Trim()
					};



					// capture is independent of hasUI. A hidden field with capture set still
					// writes its trimmed, possibly empty, text under the mapped column.
					if (firstNameConfig.capture)
					{
						user[firstNameConfig.mappingParse] = txt_firstname.Text.Trim();
					}

					if (lastNameConfig.capture)
					{
						user[lastNameConfig.mappingParse] = txt_lastname.Text.Trim();
					}

					if (dobConfig.capture && !string.IsNullOrEmpty(txt_dob.Text))
					{
						// Parses text written by HandleDateSet with ToShortDateString, so both
						// sides use the current culture's short date format.
						user[dobConfig.mappingParse] = DateTime.Parse(txt_dob.Text);
					}

					await user.SignUpAsync();

					// Handlers receive this activity through the args. This class does not
					// navigate or finish itself after sign-up.
					var args = new SignupFinishedEventArgs(true, mContext);
					SignupFinished(null, args);
					progressDialog.Hide();
				}
				catch (ParseException ex)
				{
					progressDialog.Hide();
					Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
				}
				catch (FormatException ex)
				{
					Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
					progressDialog.Hide();
				}
				catch (Exception ex)
				{
					progressDialog.Hide();
					Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
				}
			};

			// Defaults to false. LoginToParse copies it into the event args so handlers can tell
			// the screen was opened from login.
			call_from_login = Intent.GetBooleanExtra("CALL_FROM_LOGIN", false);

			//Facebook Login
			callbackManager = CallbackManagerFactory.Create();
			// Cancel and error only report to the user. Success hands off to LoginToParse, which
			// shows the dialog itself.
			var loginCallback = new FacebookCallback<LoginResult>
			{

				HandleSuccess = loginResult =>
				{
					LoginToParse();
				},
				HandleCancel = () =>
				{
					progressDialog.Hide();
					Toast.MakeText(this, "Create account has been canceled.", ToastLength.Long).Show();
				},
				HandleError = loginError =>
				{
					progressDialog.Hide();
					Toast.MakeText(this, "Unable to create an account due to an error, please try again later.", ToastLength.Long).Show();
				}
			};
			// The same callback manager is used for the global registration and the button. It
			// receives its results through OnActivityResult.
			LoginManager.Instance.RegisterCallback(callbackManager, loginCallback);

			LoginButton fbLoginButton = FindViewById<LoginButton>(Resource.Id.login_button);
			fbLoginButton.SetReadPermissions("public_profile", "email");
			fbLoginButton.RegisterCallback(callbackManager, loginCallback);
		}

		public override void OnBackPressed()
		{
			base.OnBackPressed();

			// During first-time setup, leaving this screen also opens the settings screen.
			// Otherwise back only closes it.
			if (TabGroupActivity.IsFirstTime)
			{
				StartSettingActivity();
			}
		}

		private void StartSettingActivity()
		{
			// ENABLE_HOME_MENU picks the target screen. ClearTop closes any activities above an
			// existing instance of that screen in the task.
			if (Constants.ENABLE_HOME_MENU)
			{
				var intent = new Intent(this, typeof(TeamSettingActivity));
				intent.AddFlags(ActivityFlags.ClearTop);
				StartActivity(intent);
			}
			else
			{
				var intent = new Intent(this, typeof(SettingActivity));
				intent.AddFlags(ActivityFlags.ClearTop);
				StartActivity(intent);
			}
		}

		private async void LoginToParse()
		{
			// Without a current Facebook token nothing happens and the dialog is not shown.
			if (AccessToken.CurrentAccessToken != null)
			{
				System.Console.WriteLine("Starting lohin to parse");
				progressDialog.Show();
				try
				{
					// The session expiry passed is two months from now, in local time. On failure
					// no event is raised and the user stays here.
					await ParseFacebookUtils.LogInAsync(AccessToken.CurrentAccessToken.UserId, AccessToken.CurrentAccessToken.Token, DateTime.Now.AddMonths(2));
				}
				catch (Exception)
				{
					progressDialog.Hide();
					Toast.MakeText(this, "Unable to create an account due to an error, please try again later.", ToastLength.Long).Show();
					return;
				}


				// The args are built before the Graph request so both branches of its callback
				// raise the same object.
				var args = new SignupFinishedEventArgs(true, mContext);
				if (call_from_login)
				{
					System.Console.WriteLine("One more FINISH");
					args.CallFromLogin = true;
				}

				// Request user age range

				var parameters = new Bundle();
				parameters.PutString("fields", "id,name,age_range,email,first_name,last_name");

				var graphCallback = new GraphCallback();
				// SignupFinished is raised on both branches, so a Graph error still counts as a
				// finished sign-up.
				graphCallback.RequestCompleted += async (sender, e) =>
				{
					System.Console.WriteLine("Getting age Range from Facebook");
					GraphResponse response = e.Response;

					if (response.Error == null)
					{
						// Get User's fb info here
						var data = response.JSONObject;
						// Names go to the config-mapped columns, while email, ageFrom and ageTo
						// use fixed column names. Age bounds are stored as strings, so min 21
						// becomes "21".
						if (data.Has("email"))
							ParseUser.CurrentUser["email"] = data.Get("email").ToString();
						if (data.Has("first_name"))
							ParseUser.CurrentUser[firstNameConfig.mappingParse] = data.Get("first_name").ToString();

						if (data.Has("last_name"))
							ParseUser.CurrentUser[lastNameConfig.mappingParse] = data.Get("last_name").ToString();

						// Getting Age range
						var ageResult = data.GetJSONObject("age_range");

						if (ageResult != null)
						{
							if (ageResult.Has("min"))
								ParseUser.CurrentUser["ageFrom"] = ageResult.Get("min").ToString();

							if (ageResult.Has("max"))
								ParseUser.CurrentUser["ageTo"] = ageResult.Get("max").ToString();
						}
						// A save failure is only logged, and the event below is still raised.
						try
						{
							await ParseUser.CurrentUser.SaveAsync();
						}
						catch (Exception ex)
						{
							System.Console.WriteLine(ex.Message);
						}

						SignupFinished(null, args);
						progressDialog.Dismiss();
					}
					else
					{
						// Signed up on Parse already; only the profile details are missing.
						SignupFinished(null, args);
						progressDialog.Dismiss();
					}
				};

				GraphRequest graphRequest = new GraphRequest(AccessToken.CurrentAccessToken, "/me", parameters, Xamarin.Facebook.HttpMethod.Get, graphCallback);
				// Returns at once. The dialog shown above stays up until the callback dismisses
				// it.
				graphRequest.ExecuteAsync();
			}
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			// Forwarding here is what lets the Facebook login result reach loginCallback.
			callbackManager.OnActivityResult(requestCode, (int)resultCode, data);
		}

        [Obsolete("deprecated")]
        protected override Dialog OnCreateDialog(int id, Bundle args)
        {
            if (id == DATE_PICKER_DIALOG)
            {
                // Milliseconds since the Unix epoch for now minus 14 years in UTC. The picker
                // therefore allows no date within the last 14 years.
                var maxDate = (long)DateTime.UtcNow.AddYears(-14).Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;
                // Opens at the year now minus 18. Android months are zero-based here, so 1 opens
                // February, day 1.
                var dialog = new DatePickerDialog(this, HandleDateSet, DateTime.Now.Year - 18, 1, 1);
                dialog.DatePicker.MaxDate = maxDate;
                return dialog;
            }
            return null;
        }

        private void HandleDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
		{
			_dob = e.Date;
			// The sign-up handler later parses this string back with DateTime.Parse.
			txt_dob.Text = _dob.ToShortDateString();
		}

		protected override async void OnResume()
		{
			base.OnResume();
			await ((App)this.Application).OnApplicationResume();
		}

		protected override async void OnPause()
		{
			base.OnPause();
			await ((App)this.Application).OnApplicationPause();
		}


		/// <summary>
		/// Reads the raw config by fixed child positions, not by names. Inserting or reordering
		/// nodes in the file shifts what each index reads. fields[4] to fields[9] hold the key and
		/// settings pairs for first name, last name and date of birth.
		/// </summary>
		private void LoadConfiguration()
		{
			string configuration;
			using (var streamReader = new StreamReader(this.Resources.OpenRawResource(Resource.Raw.config)))
			{
				configuration = streamReader.ReadToEnd();
			}

			var doc = new XmlDocument();
			doc.LoadXml(configuration);
			var registrationNode = doc.ChildNodes[0].ChildNodes[1];
			var section = registrationNode.ChildNodes[1];
			var fields = section.ChildNodes[3].ChildNodes;

			var facebookKey = fields[0].InnerText;
			var facebookValue = fields[2].InnerText;

			var firstNameKey = fields[4].InnerText;
			firstNameConfig = configField(firstNameKey, fields[5]);

			var lastNameKey = fields[6].InnerText;
			lastNameConfig = configField(lastNameKey, fields[7]);

			var dobKey = fields[8].InnerText;
			dobConfig = configField(dobKey, fields[9]);

		}

		/// <summary>
		/// The three flags come from child node Names, not their text. bool.Parse accepts only true
		/// or false, in any case, and throws FormatException out of OnCreate for anything else.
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
				mappingFacebook = node.ChildNodes[7].ChildNodes[3].InnerText,

			};
		}

		private void setUpActionBarButtons()
		{
			// Acts only in first-time setup, where back is hidden and Next opens the settings
			// screen. Otherwise the base buttons are left as they are.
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

		/// <summary>
		/// Adapts the Java GraphRequest.ICallback to a C# event. It derives from Java.Lang.Object
		/// so it can implement the Java interface.
		/// </summary>
		private class GraphCallback : Java.Lang.Object, GraphRequest.ICallback
		{
			public event EventHandler<GraphResponseEventArgs> RequestCompleted = delegate {};

			public void OnCompleted(GraphResponse reponse)
			{
				RequestCompleted(this, new GraphResponseEventArgs(reponse));
			}
		}

		public class GraphResponseEventArgs : EventArgs
		{
			GraphResponse _response;
			public GraphResponseEventArgs(GraphResponse response)
			{
				_response = response;
			}

			public GraphResponse Response
			{
				get { return _response; }
			}
		}
	}
}
