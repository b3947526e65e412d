// Stand-in for Mono.Android's contexts, intents and preferences (Android.Content,
// Android.Content.PM, Android.Content.Res, Android.Preferences), networking state (Android.Net)
// and utilities (Android.Util). Every context reads the one phone runtime (PhoneRuntime.Phone).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using PhoneRuntime;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string ConnectivityService = "connectivity";

        public Resources Resources
        {
            get { return Phone.Resources; }
        }

        public virtual Context ApplicationContext
        {
            get { return Phone.Application; }
        }

        public string PackageName
        {
            get { return Phone.PackageName; }
        }

        public PackageManager PackageManager
        {
            get { return Phone.PackageManager; }
        }

        public Java.IO.File FilesDir
        {
            get { return new Java.IO.File(Directory.CreateDirectory(Path.Combine(Phone.DataDir, "files")).FullName); }
        }

        public string GetString(int resId)
        {
            return Resources.GetString(resId);
        }

        public Java.Lang.Object GetSystemService(string name)
        {
            return name == ActivityService ? new ActivityManager() : name == ConnectivityService ? new Android.Net.ConnectivityManager() : null;
        }

        public virtual void StartActivity(Intent intent)
        {
            Phone.StartActivity(this, intent, -1);
        }

        public void StartActivity(Type type)
        {
            StartActivity(new Intent(this, type));
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        FromBackground = 0x4,
        NoAnimation = 0x10000,
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
        NoHistory = 0x40000000
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName, string className)
        {
            PackageName = packageName;
            ClassName = className;
        }

        public string PackageName { get; private set; }

        public string ClassName { get; private set; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        Bundle extras;

        /// <summary>
        /// The packageContext argument is ignored here. On Android, the component's package name is
        /// taken from it, so this intent carries no package.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        // The activity class this intent names, when it names one of the app's.
        internal Type ComponentType { get; private set; }

        internal string ClassName { get; private set; }

        internal string Package { get; private set; }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public ActivityFlags Flags { get; set; }

        /// <summary>
        /// This returns the intent's own bundle, so changes to it reach the intent, whereas
        /// Android's getExtras hands back a copy. It stays null until a PutExtra call.
        /// </summary>
        public Bundle Extras
        {
            get { return extras; }
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        // As on Android, setting the data clears the type and setting the type clears the data.
        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            Type = null;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            Data = null;
            return this;
        }

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }

        /// <summary>
        /// This also sets Package, so ToString shows a package= part for such intents. Android only
        /// sets the component.
        /// </summary>
        public Intent SetClassName(string packageName, string className)
        {
            Package = packageName;
            ClassName = className;
            ComponentType = null;
            return this;
        }

        Intent Put(string name, object value)
        {
            if (extras == null)
            {
                extras = new Bundle();
            }
            extras.Values[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            return Put(name, value);
        }

        public Intent PutExtra(string name, int value)
        {
            return Put(name, value);
        }

        public Intent PutExtra(string name, bool value)
        {
            return Put(name, value);
        }

        public Intent PutExtra(string name, string[] value)
        {
            return Put(name, value);
        }

        T Extra<T>(string name, T defaultValue)
        {
            return extras != null && extras.Values.TryGetValue(name, out object value) && value is T t ? t : defaultValue;
        }

        public string GetStringExtra(string name)
        {
            return Extra<string>(name, null);
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return Extra(name, defaultValue);
        }

        public bool GetBooleanExtra(string name, bool defaultValue)
        {
            return Extra(name, defaultValue);
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent(ActionChooser).Put(ExtraIntent, target).Put(ExtraTitle, title);
        }

        // One line, e.g. "action=android.intent.action.VIEW data=market://details?id=x".
        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add("action=" + Action);
            if (Data != null) parts.Add("data=" + Data);
            if (Type != null) parts.Add("type=" + Type);
            if (Package != null) parts.Add("package=" + Package);
            if (ComponentType != null || ClassName != null) parts.Add("component=" + (ComponentType != null ? ComponentType.Name : ClassName));
            if (extras != null)
            {
                parts.Add("extras={" + string.Join(", ", extras.Values.Select(e => e.Key + "=" + (e.Value is Intent i ? "(" + i + ")" : Phone.Text(e.Value)))) + "}");
            }
            return string.Join(" ", parts);
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        long GetLong(string key, long defValue);
        bool GetBoolean(string key, bool defValue);
        ICollection<string> GetStringSet(string key, ICollection<string> defValues);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values);
        void Apply();
    }
}

namespace Android.Content.PM
{
    public enum ConfigChanges
    {
        Orientation = 0x80
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    [Flags]
    public enum PackageInfoFlags
    {
        MetaData = 0x80,
        MatchDefaultOnly = 0x10000
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }

        public int VersionCode { get; internal set; }
    }

    public class ActivityInfo : Java.Lang.Object
    {
        public string Name { get; internal set; }

        public string PackageName { get; internal set; }
    }

    public class ResolveInfo : Java.Lang.Object
    {
        public ActivityInfo ActivityInfo { get; internal set; }
    }

    // Only this app is installed on the phone.
    public class PackageManager : Java.Lang.Object
    {
        public class NameNotFoundException : Android.Util.AndroidException
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != Phone.PackageName)
            {
                throw new NameNotFoundException(packageName);
            }
            return new PackageInfo { VersionName = Phone.VersionName, VersionCode = Phone.VersionCode };
        }

        /// <summary>
        /// This always returns an empty list and ignores both arguments, whereas Android lists the
        /// activities that match the intent.
        /// </summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            return new List<ResolveInfo>();
        }
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
    }

    public class TypedArray : Java.Lang.Object
    {
        readonly string[] items;

        internal TypedArray(string[] items)
        {
            this.items = items;
        }

        public int GetResourceId(int index, int defValue)
        {
            return index >= 0 && index < items.Length ? Phone.Resources.IdOf(items[index]) ?? defValue : defValue;
        }

        /// <summary>
        /// This does nothing, so the array stays usable afterwards. On Android, it goes back to a
        /// pool and must not be used again.
        /// </summary>
        public void Recycle()
        {
        }
    }
}

namespace Android.Preferences
{
    using Android.Content;

    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return SharedPreferences.Open(Phone.PackageName + "_preferences");
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// This accepts null and does no parsing, whereas Android throws on a null string.
        /// </summary>
        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return text;
        }
    }

    // The phone's network follows the device's online/offline switch.
    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo
        {
            get { return Phone.Online ? new NetworkInfo() : null; }
        }
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected
        {
            get { return Phone.Online; }
        }
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
    }

    public class AndroidException : Java.Lang.Exception
    {
        public AndroidException(string message) : base(message)
        {
        }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; internal set; }

        public float Density { get; internal set; }
    }

    // Each call prints one "LOG: D/tag: message" line.
    public static class Log
    {
        static int Print(string level, string tag, string msg)
        {
            Phone.Print("LOG: " + level + "/" + tag + ": " + msg);
            // This always returns 0, whereas Android's Log methods return the number of bytes
            // written.
            return 0;
        }

        public static int Debug(string tag, string msg)
        {
            return Print("D", tag, msg);
        }

        public static int Info(string tag, string msg)
        {
            return Print("I", tag, msg);
        }
    }
}
