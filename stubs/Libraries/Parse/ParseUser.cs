// Stand-in for the Parse .NET SDK's ParseUser: sign-up, log-in and log-out against parse-server's
// REST API, and the current user (kept in memory and in the app's files folder, so it survives a
// restart as the SDK's stored user does).
using System;
using System.IO;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseUser : ParseObject
    {
        const string StoreFileName = "parse-current-user.json";

        static ParseUser currentUser;
        static bool loaded;

        public ParseUser() : base("_User")
        {
        }

        internal string SessionToken { get; set; }

        public string Username
        {
            get { return data.TryGetValue("username", out object v) ? (string)v : null; }
            set { this["username"] = value; }
        }

        public string Password
        {
            get { return data.TryGetValue("password", out object v) ? (string)v : null; }
            set { this["password"] = value; }
        }

        public string Email
        {
            get { return data.TryGetValue("email", out object v) ? (string)v : null; }
            set { this["email"] = value; }
        }

        public static ParseUser CurrentUser
        {
            get
            {
                if (!loaded)
                {
                    loaded = true;
                    currentUser = Load();
                }
                return currentUser;
            }
        }

        internal static string CurrentSessionToken
        {
            get { return CurrentUser != null ? CurrentUser.SessionToken : null; }
        }

        public static ParseQuery<ParseUser> Query
        {
            get { return new ParseQuery<ParseUser>("_User"); }
        }

        public static async Task<ParseUser> LogInAsync(string username, string password)
        {
            var body = new JsonObject { ["username"] = username, ["password"] = password };
            JsonObject answer = await ParseRest.RequestAsync(HttpMethod.Post, "login", body, null);
            var user = new ParseUser();
            user.MergeFromServer(answer);
            SetCurrent(user);
            return user;
        }

        public async Task SignUpAsync()
        {
            var body = new JsonObject();
            foreach (string key in dirtyKeys)
            {
                body[key] = ParseRest.Encode(data[key]);
            }
            JsonObject answer = await ParseRest.RequestAsync(HttpMethod.Post, "users", body, null);
            dirtyKeys.Clear();
            MergeFromServer(answer);
            SetCurrent(this);
        }

        public override async Task SaveAsync()
        {
            await base.SaveAsync();
            if (this == currentUser)
            {
                SetCurrent(this);
            }
        }

        public static void LogOut()
        {
            string token = CurrentSessionToken;
            SetCurrent(null);
            if (token != null)
            {
                RevokeSession(token);
            }
        }

        static async void RevokeSession(string token)
        {
            try
            {
                await ParseRest.RequestAsync(HttpMethod.Post, "logout", new JsonObject(), token);
            }
            catch (Exception)
            {
                // The user is logged out on the device whatever the server answers.
            }
        }

        internal override void MergeFromServer(JsonObject json)
        {
            base.MergeFromServer(json);
            if (data.TryGetValue("sessionToken", out object token))
            {
                SessionToken = (string)token;
                data.Remove("sessionToken");
            }
            // The server never echoes the password; the device does not keep it.
            data.Remove("password");
        }

        internal static void SetCurrent(ParseUser user)
        {
            loaded = true;
            currentUser = user;
            string path = StorePath();
            if (path == null)
            {
                return;
            }
            if (user == null)
            {
                File.Delete(path);
                return;
            }
            var json = (JsonObject)ParseRest.Encode(user.data);
            json["objectId"] = user.ObjectId;
            json["sessionToken"] = user.SessionToken;
            File.WriteAllText(path, json.ToJsonString());
        }

        static ParseUser Load()
        {
            string path = StorePath();
            if (path == null || !File.Exists(path))
            {
                return null;
            }
            var user = new ParseUser();
            user.MergeFromServer((JsonObject)JsonNode.Parse(File.ReadAllText(path)));
            return user;
        }

        static string StorePath()
        {
            var context = Android.App.Application.Context;
            return context == null ? null : Path.Combine(context.FilesDir.AbsolutePath, StoreFileName);
        }
    }
}
