// The phone runtime behind the Mono.Android stand-in: the UI loop with its synchronization
// context, the app's task (activity stack and lifecycle), dialogs, the data folder, the network
// switch and the console output. stubs/Device drives it through Phone.Start and Phone.Execute.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Runtime;
using Android.Views;

namespace PhoneRuntime
{
    // One thread runs every callback and continuation in order. Idle: nothing queued or running
    // and no async void method of the app still pending.
    public static class UiThread
    {
        static readonly Queue<Action> queue = new Queue<Action>();
        static Thread thread;
        static bool busy;
        static int pending;

        sealed class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                UiThread.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == thread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    UiThread.Post(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }

            public override void OperationStarted()
            {
                Interlocked.Increment(ref pending);
            }

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref pending);
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }

        internal static void Start()
        {
            if (thread != null)
            {
                return;
            }
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public static void Post(Action action)
        {
            lock (queue)
            {
                queue.Enqueue(action);
                Monitor.Pulse(queue);
            }
        }

        public static bool IsIdle
        {
            get
            {
                lock (queue)
                {
                    return queue.Count == 0 && !busy && Volatile.Read(ref pending) == 0;
                }
            }
        }

        // Waits until the loop has stayed idle for a moment; false when the time ran out.
        public static bool WaitIdle(TimeSpan timeout)
        {
            var until = DateTime.UtcNow + timeout;
            int quiet = 0;
            while (quiet < 3)
            {
                if (DateTime.UtcNow > until)
                {
                    return false;
                }
                Thread.Sleep(15);
                quiet = IsIdle ? quiet + 1 : 0;
            }
            return true;
        }

        static void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new Context());
            while (true)
            {
                Action action;
                lock (queue)
                {
                    while (queue.Count == 0)
                    {
                        Monitor.Wait(queue);
                    }
                    action = queue.Dequeue();
                    busy = true;
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Phone.Unhandled(e);
                }
                finally
                {
                    lock (queue)
                    {
                        busy = false;
                    }
                }
            }
        }
    }

    public static partial class Phone
    {
        internal enum State
        {
            New,
            Created,
            Resumed,
            Paused,
            Destroyed
        }

        const string LauncherPackage = "com.android.launcher3";

        internal static readonly List<Activity> Stack = new List<Activity>();
        internal static readonly List<Dialog> Dialogs = new List<Dialog>();
        internal static readonly PackageManager PackageManager = new PackageManager();
        static int pendingLaunches;
        static Type[] appTypes;

        internal static Application Application { get; private set; }
        internal static Resources Resources { get; private set; }
        internal static string PackageName { get; private set; }
        internal static string VersionName { get; private set; }
        internal static int VersionCode { get; private set; }
        internal static string DataDir { get; private set; }
        internal static bool Online { get; set; } = true;
        internal static bool Home { get; set; }

        // Without network no HTTP call gets through, as on a phone: while offline every request
        // is sent to a proxy no one listens on (127.0.0.1:9) and fails to connect.
        sealed class NetworkSwitch : System.Net.IWebProxy
        {
            public System.Net.ICredentials Credentials { get; set; }

            public Uri GetProxy(Uri destination)
            {
                return new Uri("http://127.0.0.1:9/");
            }

            public bool IsBypassed(Uri host)
            {
                return Online;
            }
        }

        // Loads the app's manifest and resources, starts the UI loop and creates the app's
        // [Application] class (OnCreate), as Android does when the app's process starts.
        public static void Start(Assembly app, string dataDir)
        {
            foreach (AssemblyName reference in app.GetReferencedAssemblies())
            {
                Assembly.Load(reference);
            }
            DataDir = Directory.CreateDirectory(dataDir).FullName;
            string folder = Path.GetDirectoryName(app.Location);
            XElement manifest = XDocument.Load(Path.Combine(folder, "AndroidManifest.xml")).Root;
            XNamespace android = "http://schemas.android.com/apk/res/android";
            PackageName = (string)manifest.Attribute("package");
            VersionName = (string)manifest.Attribute(android + "versionName");
            VersionCode = (int?)manifest.Attribute(android + "versionCode") ?? 0;
            Resources = new Resources(Path.Combine(folder, "Resources"), app.GetType(PackageName + ".Resource"));
            appTypes = app.GetTypes();
            System.Net.Http.HttpClient.DefaultProxy = new NetworkSwitch();
            // An exception on another thread kills the app as well.
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => Crash((Exception)e.ExceptionObject);
            UiThread.Start();
            UiThread.Post(() =>
            {
                Type appType = appTypes.FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null) ?? typeof(Application);
                Application = (Application)Activator.CreateInstance(appType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                Application.OnCreate();
            });
        }

        // Starts the launcher activity, or the named one (as `am start`), with the given extras.
        public static void Launch(IDictionary<string, string> extras, string activityName)
        {
            UiThread.Post(() =>
            {
                Type main = activityName != null
                    ? appTypes.First(t => t.Name == activityName || t.FullName == activityName)
                    : appTypes.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                var intent = new Intent(Application, main) { Action = Intent.ActionMain };
                foreach (var extra in extras)
                {
                    intent.PutExtra(extra.Key, extra.Value);
                }
                StartActivity(Application, intent.AddFlags(ActivityFlags.NewTask), -1);
            });
        }

        public static void Print(string line)
        {
            Console.Out.WriteLine(line);
            Console.Out.Flush();
        }

        internal static string OneLine(string text)
        {
            return (text ?? "").Replace("\r", "").Replace("\n", "\\n");
        }

        internal static string Quote(string text)
        {
            return "\"" + OneLine((text ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"")) + "\"";
        }

        internal static string Text(object value)
        {
            if (value is bool b)
            {
                return b ? "true" : "false";
            }
            if (value is string[] array)
            {
                return "[" + string.Join(", ", array) + "]";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        // An exception that reached the UI loop: the app's handler may take it, else the app dies.
        internal static void Unhandled(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            bool handled;
            try
            {
                handled = AndroidEnvironment.Raise(e);
            }
            catch (Exception)
            {
                handled = false;
            }
            if (!handled)
            {
                Crash(e);
                Environment.Exit(1);
            }
        }

        static void Crash(Exception e)
        {
            MethodBase where = new System.Diagnostics.StackTrace(e).GetFrame(0)?.GetMethod();
            Print("CRASH: " + e.GetType().FullName + ": " + OneLine(e.Message) + (where == null ? "" : " (at " + where.DeclaringType?.FullName + "." + where.Name + ")"));
        }

        internal static ComponentName TopComponent()
        {
            Activity top = Stack.LastOrDefault(a => !a.IsFinishing);
            if (Home || (top == null && Volatile.Read(ref pendingLaunches) == 0))
            {
                return new ComponentName(LauncherPackage, LauncherPackage + ".Launcher");
            }
            return new ComponentName(PackageName, top == null ? "" : top.GetType().FullName);
        }

        static Activity TopActivity
        {
            get { return Stack.LastOrDefault(a => a.state != State.Destroyed); }
        }

        // Intents for another app are printed, not opened; the app's activities start on the loop.
        internal static void StartActivity(Context from, Intent intent, int requestCode)
        {
            // An intent without a component class is only printed. It is never matched against the
            // app's own intent filters. Nothing is thrown where Android would raise
            // ActivityNotFoundException for an intent that no activity handles.
            if (intent.ComponentType == null)
            {
                Print("INTENT: " + OneLine(intent.ToString()));
                return;
            }
            Interlocked.Increment(ref pendingLaunches);
            UiThread.Post(() => Launch(intent, from as Activity, requestCode));
        }

        internal static Activity NewActivity(Intent intent)
        {
            var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
            activity.Intent = intent;
            activity.Title = intent.ComponentType.GetCustomAttribute<ActivityAttribute>()?.Label ?? intent.ComponentType.Name;
            return activity;
        }

        // The launch counts as pending until the new activity is on the stack, so the activities
        // paused or finished on the way see the app, not the launcher, on top.
        static void Launch(Intent intent, Activity caller, int requestCode)
        {
            Home = false;
            if ((intent.Flags & ActivityFlags.ClearTop) != 0)
            {
                int index = Stack.FindLastIndex(a => a.GetType() == intent.ComponentType && !a.IsFinishing);
                if (index >= 0)
                {
                    foreach (Activity above in Stack.Skip(index).Reverse().ToList())
                    {
                        above.IsFinishing = true;
                        Destroy(above);
                    }
                }
            }
            Activity previous = TopActivity;
            if (previous != null)
            {
                Pause(previous);
            }
            Activity activity = NewActivity(intent);
            if (requestCode >= 0)
            {
                activity.resultTo = caller;
                activity.requestCode = requestCode;
            }
            Stack.Add(activity);
            Interlocked.Decrement(ref pendingLaunches);
            activity.state = State.Created;
            activity.PerformCreate();
            if (!activity.IsFinishing)
            {
                Resume(activity);
            }
            if (previous != null && previous.state != State.Destroyed && ((previous.Intent.Flags & ActivityFlags.NoHistory) != 0 || previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true))
            {
                previous.IsFinishing = true;
                Destroy(previous);
            }
        }

        internal static void Finish(Activity activity)
        {
            if (!activity.IsFinishing)
            {
                activity.IsFinishing = true;
                UiThread.Post(() => Destroy(activity));
            }
        }

        internal static void Resume(Activity activity)
        {
            if (activity.state == State.Resumed || activity.state == State.Destroyed || activity.IsFinishing)
            {
                return;
            }
            activity.state = State.Resumed;
            if (activity.parent == null)
            {
                Print("ACTIVITY: " + activity.GetType().Name);
            }
            activity.PerformResume();
            if (activity.parent == null && !activity.menuCreated)
            {
                activity.menuCreated = true;
                CreateOptionsMenu(activity);
            }
        }

        internal static void Pause(Activity activity)
        {
            if (activity.state == State.Resumed)
            {
                activity.state = State.Paused;
                activity.PerformPause();
            }
        }

        // Destroys the activity; a finished result goes to its caller, and the activity below
        // comes back unless another is being started.
        internal static void Destroy(Activity activity)
        {
            if (activity.state == State.Destroyed)
            {
                return;
            }
            Pause(activity);
            activity.state = State.Destroyed;
            activity.PerformDestroy();
            Dialogs.RemoveAll(d => d.Context == activity);
            if (!Stack.Remove(activity))
            {
                return;
            }
            if (activity.resultTo != null && activity.resultTo.state != State.Destroyed)
            {
                activity.resultTo.PerformActivityResult(activity.requestCode, activity.resultCode, activity.resultData);
            }
            if (!Home && pendingLaunches == 0)
            {
                Activity top = TopActivity;
                if (top != null)
                {
                    Resume(top);
                }
                else
                {
                    Print("ACTIVITY: launcher");
                }
            }
        }

        sealed class Menu : IMenu
        {
            /// <summary>
            /// Does nothing, so the item stays. Android's removeItem removes the item with that id.
            /// </summary>
            public void RemoveItem(int id)
            {
            }
        }

        internal static void CreateOptionsMenu(Activity activity)
        {
            if (activity.state != State.Destroyed)
            {
                var menu = new Menu();
                activity.OnCreateOptionsMenu(menu);
                activity.OnPrepareOptionsMenu(menu);
            }
        }
    }

    // A preferences file in <data>/shared_prefs, in Android's XML form. Edits apply to memory and
    // are written at once.
    sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly string path;

        SharedPreferences(string path)
        {
            this.path = path;
            if (!File.Exists(path))
            {
                return;
            }
            foreach (XElement e in XDocument.Load(path).Root.Elements())
            {
                string key = (string)e.Attribute("name");
                string value = (string)e.Attribute("value");
                // Only string, long, boolean and set entries are read. Int and float entries,
                // which Android's preferences file can also hold, are skipped.
                switch (e.Name.LocalName)
                {
                    case "string": values[key] = e.Value; break;
                    case "long": values[key] = long.Parse(value, CultureInfo.InvariantCulture); break;
                    case "boolean": values[key] = bool.Parse(value); break;
                    case "set": values[key] = new HashSet<string>(e.Elements().Select(s => s.Value)); break;
                }
            }
        }

        internal static SharedPreferences Open(string name)
        {
            lock (open)
            {
                if (!open.TryGetValue(name, out SharedPreferences prefs))
                {
                    open[name] = prefs = new SharedPreferences(Path.Combine(Phone.DataDir, "shared_prefs", name + ".xml"));
                }
                return prefs;
            }
        }

        T Get<T>(string key, T defValue)
        {
            lock (values)
            {
                // A stored value of another type gives back the default here. Android throws
                // ClassCastException in that case.
                return values.TryGetValue(key, out object value) && value is T t ? t : defValue;
            }
        }

        public string GetString(string key, string defValue)
        {
            return Get(key, defValue);
        }

        public long GetLong(string key, long defValue)
        {
            return Get(key, defValue);
        }

        public bool GetBoolean(string key, bool defValue)
        {
            return Get(key, defValue);
        }

        public ICollection<string> GetStringSet(string key, ICollection<string> defValues)
        {
            HashSet<string> set = Get<HashSet<string>>(key, null);
            return set == null ? defValues : new HashSet<string>(set);
        }

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        void Apply(Dictionary<string, object> changes)
        {
            lock (values)
            {
                foreach (var change in changes)
                {
                    if (change.Value == null)
                    {
                        values.Remove(change.Key);
                    }
                    else
                    {
                        values[change.Key] = change.Value;
                    }
                }
                var map = new XElement("map", values.Select(v =>
                    v.Value is string s ? new XElement("string", new XAttribute("name", v.Key), s)
                    : v.Value is HashSet<string> set ? new XElement("set", new XAttribute("name", v.Key), set.Select(i => new XElement("string", i)))
                    : new XElement(v.Value is bool ? "boolean" : "long", new XAttribute("name", v.Key), new XAttribute("value", Phone.Text(v.Value)))));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // The file is written at once on the calling thread. Android's apply updates
                // memory at once but writes the file in the background.
                File.WriteAllText(path, "<?xml version='1.0' encoding='utf-8' standalone='yes' ?>\n" + map + "\n");
            }
        }

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly Dictionary<string, object> changes = new Dictionary<string, object>();

            public Editor(SharedPreferences prefs)
            {
                this.prefs = prefs;
            }

            ISharedPreferencesEditor Put(string key, object value)
            {
                changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                return Put(key, value);
            }

            public ISharedPreferencesEditor PutLong(string key, long value)
            {
                return Put(key, value);
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value)
            {
                return Put(key, value);
            }

            public ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values)
            {
                // A null set throws here. Android's putStringSet takes null as removing the key.
                return Put(key, new HashSet<string>(values));
            }

            public void Apply()
            {
                prefs.Apply(changes);
                changes.Clear();
            }
        }
    }
}
