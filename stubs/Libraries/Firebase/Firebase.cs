// Stand-in for Firebase (Firebase, Firebase.Iid, Firebase.Messaging): the instance ID token,
// issued on the app's first start, kept in the app's files folder, and delivered once to the
// app's services that filter com.google.firebase.INSTANCE_ID_EVENT (OnTokenRefresh on the UI loop).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        static FirebaseApp instance;

        FirebaseApp()
        {
        }

        public static FirebaseApp InitializeApp(Context context)
        {
            if (instance == null)
            {
                instance = new FirebaseApp();
                // The instance ID is issued as soon as Firebase starts.
                Firebase.Iid.FirebaseInstanceId.Instance.EnsureToken();
            }
            return instance;
        }
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId : Java.Lang.Object
    {
        const string TokenFileName = "firebase-instance-id-token";
        const string TokenRefreshAction = "com.google.firebase.INSTANCE_ID_EVENT";

        static readonly FirebaseInstanceId instance = new FirebaseInstanceId();

        string token;

        FirebaseInstanceId()
        {
        }

        public static FirebaseInstanceId Instance
        {
            get { return instance; }
        }

        public string Token
        {
            get
            {
                EnsureToken();
                return token;
            }
        }

        // Reads the stored token, or issues, stores and announces a new one.
        internal void EnsureToken()
        {
            if (token != null)
            {
                return;
            }
            string path = Path.Combine(Application.Context.FilesDir.AbsolutePath, TokenFileName);
            if (File.Exists(path))
            {
                token = File.ReadAllText(path);
                return;
            }
            token = Guid.NewGuid().ToString("N") + ":" + Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            File.WriteAllText(path, token);
            new Handler(Looper.MainLooper).Post(DeliverToken);
        }

        static void DeliverToken()
        {
            var serviceTypes = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(TypesOf)
                .Where(t => typeof(FirebaseInstanceIdService).IsAssignableFrom(t) && !t.IsAbstract)
                .Where(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(TokenRefreshAction)));
            foreach (Type type in serviceTypes)
            {
                var service = (FirebaseInstanceIdService)Activator.CreateInstance(type);
                service.OnCreate();
                service.OnTokenRefresh();
                service.OnDestroy();
            }
        }

        static Type[] TypesOf(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }
    }

    public class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh()
        {
        }
    }
}

namespace Firebase.Messaging
{
    // Keeps the namespace in the assembly's metadata so that `using Firebase.Messaging;` compiles;
    // the app takes nothing from it.
    internal static class NamespaceAnchor
    {
    }
}
