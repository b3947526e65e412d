// Stand-in for the Facebook Android SDK core (Xamarin.Facebook): SDK start-up, callback manager and
// callbacks, the access token, and Graph API requests, which are answered from the device's
// Facebook test account (test-account.json beside this assembly).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Android.Content;
using Android.OS;
using Org.Json;

namespace Xamarin.Facebook
{
    public static class FacebookSdk
    {
        // Nothing to set up: the test account is read when it is needed.
        public static void SdkInitialize(Context context)
        {
        }
    }

    public class FacebookException : Exception
    {
        public FacebookException(string message) : base(message)
        {
        }
    }

    public interface IFacebookCallback
    {
        void OnSuccess(Java.Lang.Object result);
        void OnCancel();
        void OnError(FacebookException error);
    }

    public interface ICallbackManager
    {
        bool OnActivityResult(int requestCode, int resultCode, Intent data);
    }

    public static class CallbackManagerFactory
    {
        public static ICallbackManager Create()
        {
            return new CallbackManager();
        }
    }

    // Holds the login callback registered through LoginManager or LoginButton. The login here
    // finishes without another activity, so no activity result ever reaches it.
    internal class CallbackManager : ICallbackManager
    {
        internal IFacebookCallback LoginCallback { get; set; }

        public bool OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            return false;
        }
    }

    public class AccessToken : Java.Lang.Object
    {
        internal AccessToken(string token, string userId, string[] permissions)
        {
            Token = token;
            UserId = userId;
            Permissions = permissions;
        }

        // The permissions granted at login; the Graph API leaves out fields they do not cover.
        internal string[] Permissions { get; private set; }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string Token { get; private set; }

        public string UserId { get; private set; }
    }

    // The Facebook user of this device: a test account read from test-account.json.
    internal static class TestAccount
    {
        public static JsonObject Load()
        {
            string folder = Path.GetDirectoryName(typeof(TestAccount).Assembly.Location);
            return (JsonObject)JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "Facebook", "test-account.json")));
        }

        public static string TokenFor(string id)
        {
            return "fbtest-token-" + id;
        }
    }

    public enum HttpMethod
    {
        Get
    }

    public class FacebookRequestError : Java.Lang.Object
    {
    }

    public class GraphResponse : Java.Lang.Object
    {
        internal GraphResponse(JSONObject jsonObject, FacebookRequestError error)
        {
            JSONObject = jsonObject;
            Error = error;
        }

        public JSONObject JSONObject { get; private set; }

        public FacebookRequestError Error { get; private set; }
    }

    public class GraphRequest : Java.Lang.Object
    {
        public interface ICallback
        {
            void OnCompleted(GraphResponse response);
        }

        readonly AccessToken accessToken;
        readonly string graphPath;
        readonly Bundle parameters;
        readonly HttpMethod httpMethod;
        readonly ICallback callback;

        public GraphRequest(AccessToken accessToken, string graphPath, Bundle parameters, HttpMethod httpMethod, ICallback callback)
        {
            this.accessToken = accessToken;
            this.graphPath = graphPath;
            this.parameters = parameters;
            this.httpMethod = httpMethod;
            this.callback = callback;
        }

        // Answers on the UI loop, as the SDK delivers a request's callback on the main thread.
        public void ExecuteAsync()
        {
            new Handler(Looper.MainLooper).Post(() =>
            {
                GraphResponse response = Execute();
                if (callback != null)
                {
                    callback.OnCompleted(response);
                }
            });
        }

        GraphResponse Execute()
        {
            // An error without a network, for a token that is not the test account's, or for another request than GET /me.
            JsonObject account = TestAccount.Load();
            if (!Network.IsOnline || accessToken == null || accessToken.Token != TestAccount.TokenFor((string)account["id"])
                || httpMethod != HttpMethod.Get || graphPath != "/me")
            {
                return new GraphResponse(null, new FacebookRequestError());
            }

            string fields = parameters != null ? parameters.GetString("fields") : null;
            IEnumerable<string> names = string.IsNullOrEmpty(fields)
                ? new[] { "id", "name" }
                : fields.Split(',').Select(f => f.Trim());
            var answer = new JsonObject();
            foreach (string name in names)
            {
                bool granted = name != "email" || accessToken.Permissions.Contains("email");
                if (granted && account.ContainsKey(name) && !answer.ContainsKey(name))
                {
                    answer[name] = account[name].DeepClone();
                }
            }
            return new GraphResponse(new JSONObject(answer.ToJsonString()), null);
        }
    }
}
