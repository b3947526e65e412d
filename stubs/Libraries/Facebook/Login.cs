// Stand-in for the Facebook Android SDK's login (Xamarin.Facebook.Login, .Login.Widget): the
// login manager and the login button. Logging in signs the device's Facebook test account in
// (no Facebook screen) and reports success to the registered callback on the UI loop (an error
// when the phone is offline).
using System;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Widget;
using Xamarin.Facebook;

namespace Xamarin.Facebook.Login
{
    public class LoginResult : Java.Lang.Object
    {
        internal LoginResult(AccessToken accessToken)
        {
            AccessToken = accessToken;
        }

        public AccessToken AccessToken { get; private set; }
    }

    public class LoginManager : Java.Lang.Object
    {
        static readonly LoginManager instance = new LoginManager();

        public static LoginManager Instance
        {
            get { return instance; }
        }

        public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback)
        {
            ((CallbackManager)callbackManager).LoginCallback = callback;
        }

        public void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        // Signs the test account in and tells the callback registered in the manager.
        internal void LogInWithTestAccount(ICallbackManager callbackManager, string[] permissions)
        {
            new Handler(Looper.MainLooper).Post(() =>
            {
                var manager = callbackManager as CallbackManager;
                IFacebookCallback callback = manager != null ? manager.LoginCallback : null;
                if (!Network.IsOnline)
                {
                    if (callback != null)
                    {
                        callback.OnError(new FacebookException("No network connection."));
                    }
                    return;
                }
                string id = (string)TestAccount.Load()["id"];
                var token = new AccessToken(TestAccount.TokenFor(id), id, permissions);
                AccessToken.CurrentAccessToken = token;
                if (callback != null)
                {
                    callback.OnSuccess(new LoginResult(token));
                }
            });
        }
    }
}

namespace Xamarin.Facebook.Login.Widget
{
    using Xamarin.Facebook.Login;

    public class LoginButton : Button
    {
        ICallbackManager callbackManager;
        string[] readPermissions = { "public_profile" };

        public LoginButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Text = "Log in with Facebook";
            Click += (sender, e) => LoginManager.Instance.LogInWithTestAccount(callbackManager, readPermissions);
        }

        public void SetReadPermissions(params string[] permissions)
        {
            readPermissions = permissions;
        }

        public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback)
        {
            this.callbackManager = callbackManager;
            LoginManager.Instance.RegisterCallback(callbackManager, callback);
        }
    }
}
