// Stand-in for Mono.Android's activities and application classes (Android.App): the activity
// lifecycle, activity groups and tabs, the application and services, and the attributes the app
// declares them with. The phone runtime (PhoneRuntime.Phone) drives the lifecycle.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using PhoneRuntime;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; private set; }
    }

    public class Application : Context
    {
        /// <summary>
        /// Both arguments are ignored here, and no Java peer is attached.
        /// </summary>
        public Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public static Context Context
        {
            get { return Phone.Application; }
        }

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }
    }

    public abstract class Service : Context
    {
        public virtual void OnCreate()
        {
        }

        public virtual void OnDestroy()
        {
        }
    }

    public class ActivityManager : Java.Lang.Object
    {
        public class RunningTaskInfo : Java.Lang.Object
        {
            public ComponentName TopActivity { get; internal set; }
        }

        // The task on top of the phone: the app's, or the launcher's while the app is in the background.
        public IList<RunningTaskInfo> GetRunningTasks(int maxNum)
        {
            // maxNum is ignored: this stub always returns exactly one task, whereas Android
            // returns up to maxNum.
            return new List<RunningTaskInfo> { new RunningTaskInfo { TopActivity = Phone.TopComponent() } };
        }
    }

    public class Activity : Context
    {
        internal Activity parent;
        internal Window window;
        internal Phone.State state;
        internal Activity resultTo;
        internal int requestCode = -1;
        internal Result resultCode = Result.Canceled;
        internal Intent resultData;
        internal bool menuCreated;
        readonly Dictionary<int, Dialog> managedDialogs = new Dictionary<int, Dialog>();

        public Intent Intent { get; set; }

        public string Title { get; set; }

        public Activity Parent
        {
            get { return parent; }
        }

        public Application Application
        {
            get { return Phone.Application; }
        }

        public bool IsFinishing { get; internal set; }

        public Window Window
        {
            get { return window ?? (window = new Window(this)); }
        }

        public LayoutInflater LayoutInflater
        {
            get { return LayoutInflater.From(this); }
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnPostCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        internal void PerformCreate()
        {
            // The saved state is always null here, even where Android would pass one to a
            // recreated activity.
            OnCreate(null);
            if (!IsFinishing)
            {
                OnPostCreate(null);
            }
        }

        internal void PerformResume()
        {
            OnResume();
        }

        internal void PerformPause()
        {
            OnPause();
        }

        internal void PerformDestroy()
        {
            OnDestroy();
        }

        internal void PerformActivityResult(int code, Result result, Intent data)
        {
            OnActivityResult(code, result, data);
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            return keyCode == Keycode.Back;
        }

        public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                OnBackPressed();
                return true;
            }
            return false;
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnPrepareOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        public virtual void OnContentChanged()
        {
        }

        // A child activity asks its parent to finish it; the parent's default is to finish itself.
        public void Finish()
        {
            if (parent != null)
            {
                parent.FinishFromChild(this);
            }
            else
            {
                Phone.Finish(this);
            }
        }

        public virtual void FinishFromChild(Activity child)
        {
            Finish();
        }

        /// <summary>
        /// Empty in this stub; Android's version finishes the activity that the child started with
        /// requestCode.
        /// </summary>
        public virtual void FinishActivityFromChild(Activity child, int requestCode)
        {
        }

        public void SetResult(Result resultCode, Intent data)
        {
            this.resultCode = resultCode;
            resultData = data;
        }

        public override void StartActivity(Intent intent)
        {
            StartActivityForResult(intent, -1);
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Phone.StartActivity(this, intent, requestCode);
        }

        public bool RequestWindowFeature(WindowFeatures featureId)
        {
            // Always true in this stub, and featureId is ignored; Android reports whether it can
            // add the feature.
            return true;
        }

        public void OverridePendingTransition(int enterAnim, int exitAnim)
        {
        }

        public void InvalidateOptionsMenu()
        {
            UiThread.Post(() => Phone.CreateOptionsMenu(this));
        }

        public void SetContentView(int layoutResID)
        {
            Window.DecorView.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, Window.DecorView, true);
            OnContentChanged();
        }

        public void SetContentView(View view)
        {
            Window.DecorView.RemoveAllViews();
            Window.DecorView.AddView(view);
            OnContentChanged();
        }

        public View FindViewById(int id)
        {
            return Window.DecorView.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return Window.DecorView.FindViewById<T>(id);
        }

        // Managed dialogs: created once per id through OnCreateDialog, then shown again.
        [Obsolete("deprecated")]
        public void ShowDialog(int id)
        {
            if (!managedDialogs.TryGetValue(id, out Dialog dialog))
            {
                dialog = OnCreateDialog(id, null);
                if (dialog == null)
                {
                    throw new ArgumentException("no dialog with id " + id + " was ever shown via Activity#showDialog");
                }
                managedDialogs[id] = dialog;
            }
            // Unlike Android, no OnPrepareDialog step runs before each show.
            dialog.Show();
        }

        [Obsolete("deprecated")]
        protected virtual Dialog OnCreateDialog(int id, Bundle args)
        {
            return null;
        }
    }

    // Runs activities inside this one: each child's window is shown in this activity's views.
    public class ActivityGroup : Activity
    {
        LocalActivityManager localActivityManager;

        public LocalActivityManager LocalActivityManager
        {
            get { return localActivityManager ?? (localActivityManager = new LocalActivityManager(this)); }
        }

        protected override void OnResume()
        {
            base.OnResume();
            LocalActivityManager.DispatchResume();
        }

        protected override void OnPause()
        {
            base.OnPause();
            LocalActivityManager.DispatchPause();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            LocalActivityManager.DispatchDestroy();
        }
    }

    public class LocalActivityManager : Java.Lang.Object
    {
        readonly Activity host;
        readonly List<KeyValuePair<string, Activity>> records = new List<KeyValuePair<string, Activity>>();
        bool hostResumed;

        internal LocalActivityManager(Activity host)
        {
            this.host = host;
        }

        // The child started last; it is resumed while its host is.
        internal Activity Current { get; private set; }

        public Activity GetActivity(string id)
        {
            return records.FirstOrDefault(r => r.Key == id).Value;
        }

        // An id already running the same activity is shown again, unless the intent clears the
        // top: then, as for a different activity, the old one is destroyed and a new one created.
        public Window StartActivity(string id, Intent intent)
        {
            Activity old = GetActivity(id);
            if (old != null)
            {
                if ((intent.Flags & ActivityFlags.ClearTop) == 0 && old.Intent.ComponentType == intent.ComponentType)
                {
                    old.Intent = intent;
                    MakeCurrent(old);
                    return old.Window;
                }
                DestroyActivity(id, true);
            }
            Activity activity = Phone.NewActivity(intent);
            activity.parent = host;
            records.Add(new KeyValuePair<string, Activity>(id, activity));
            activity.state = Phone.State.Created;
            activity.PerformCreate();
            MakeCurrent(activity);
            return activity.state == Phone.State.Destroyed ? null : activity.Window;
        }

        public Window DestroyActivity(string id, bool finish)
        {
            Activity activity = GetActivity(id);
            if (activity == null)
            {
                return null;
            }
            records.RemoveAll(r => r.Key == id);
            if (Current == activity)
            {
                Current = null;
            }
            activity.IsFinishing = finish;
            Phone.Destroy(activity);
            return activity.window;
        }

        void MakeCurrent(Activity activity)
        {
            if (Current != null && Current != activity)
            {
                Phone.Pause(Current);
            }
            Current = activity;
            if (hostResumed)
            {
                Phone.Resume(activity);
            }
        }

        internal void DispatchResume()
        {
            hostResumed = true;
            if (Current != null)
            {
                Phone.Resume(Current);
            }
        }

        internal void DispatchPause()
        {
            hostResumed = false;
            if (Current != null)
            {
                Phone.Pause(Current);
            }
        }

        internal void DispatchDestroy()
        {
            foreach (var record in records.ToList())
            {
                DestroyActivity(record.Key, host.IsFinishing);
            }
        }
    }

    public class TabActivity : ActivityGroup
    {
        TabHost tabHost;

        public TabHost TabHost
        {
            get { return tabHost; }
        }

        public override void OnContentChanged()
        {
            base.OnContentChanged();
            tabHost = FindViewById<TabHost>(Android.Resource.Id.Tabhost);
            if (tabHost != null)
            {
                tabHost.Setup(LocalActivityManager);
            }
        }
    }

    public class Dialog : Java.Lang.Object
    {
        internal bool cancelable = true;

        public Dialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; private set; }

        public bool IsShowing { get; private set; }

        public void Show()
        {
            if (!IsShowing)
            {
                IsShowing = true;
                Phone.Dialogs.Add(this);
            }
        }

        public void Dismiss()
        {
            IsShowing = false;
            Phone.Dialogs.Remove(this);
        }

        public void Hide()
        {
            // Here hiding removes the dialog, like Dismiss; Android's hide only makes the window
            // invisible and keeps the dialog showing.
            Dismiss();
        }

        public void SetCancelable(bool flag)
        {
            cancelable = flag;
        }
    }

    public class AlertDialog : Dialog
    {
        // Buttons by Android's "which": -1 positive, -2 negative, -3 neutral.
        internal readonly SortedDictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>> buttons = new SortedDictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>>(Comparer<int>.Create((a, b) => b.CompareTo(a)));

        protected AlertDialog(Context context) : base(context)
        {
        }

        internal string Title { get; set; }

        internal string Message { get; set; }

        public void SetMessage(string message)
        {
            Message = message;
        }

        internal void Click(int which)
        {
            buttons[which].Value?.Invoke(this, new DialogClickEventArgs());
            Dismiss();
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;

            public Builder(Context context)
            {
                dialog = new AlertDialog(context);
            }

            public Builder SetTitle(string title)
            {
                dialog.Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                dialog.Message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.buttons[-1] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler);
                return this;
            }

            public AlertDialog Create()
            {
                // Returns the same dialog on every call, whereas Android's builder makes a new
                // AlertDialog each time, so a later builder call here changes a dialog already
                // returned.
                return dialog;
            }
        }
    }

    public enum ProgressDialogStyle
    {
        Spinner = 0
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context)
        {
        }

        public bool Indeterminate { get; set; }

        /// <summary>
        /// The style is ignored in this stub.
        /// </summary>
        public void SetProgressStyle(ProgressDialogStyle style)
        {
        }
    }

    public class DatePickerDialog : AlertDialog
    {
        readonly EventHandler<DateSetEventArgs> callBack;

        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            this.callBack = callBack;
            DatePicker = new DatePicker(context);
            DatePicker.UpdateDate(year, monthOfYear, dayOfMonth);
            // The button texts are fixed English words here, where Android takes localized
            // strings.
            buttons[-1] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>("OK", (s, e) => callBack?.Invoke(this, new DateSetEventArgs(DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth)));
            buttons[-2] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>("Cancel", null);
        }

        public DatePicker DatePicker { get; private set; }

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(int year, int monthOfYear, int dayOfMonth)
            {
                Date = new DateTime(year, monthOfYear + 1, dayOfMonth);
            }

            public DateTime Date { get; private set; }
        }
    }
}
