// Stand-in for Mono.Android's runtime glue (Android.Runtime) and the OS classes the app uses
// (Android.OS): bundles, the build description, and Handler/Looper posting to the UI loop.
using System;
using System.Collections.Generic;
using System.Linq;
using PhoneRuntime;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }

        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        // Told of every exception that reaches the UI loop; unhandled, the app crashes.
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static bool Raise(Exception exception)
        {
            var args = new RaiseThrowableEventArgs(exception);
            UnhandledExceptionRaiser?.Invoke(null, args);
            return args.Handled;
        }
    }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this Java.Lang.Object instance) where TResult : class
        {
            return (TResult)(object)instance;
        }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void PutString(string key, string value)
        {
            Values[key] = value;
        }

        public string GetString(string key)
        {
            return Values.TryGetValue(key, out object value) ? value as string : null;
        }

        public Java.Lang.Object Get(string key)
        {
            return Values.TryGetValue(key, out object value) ? Phone.Text(value) : null;
        }

        public ICollection<string> KeySet()
        {
            return Values.Keys.ToList();
        }
    }

    public static class Build
    {
        /// <summary>
        /// Model and VERSION.Release are fixed strings here ("Phone" and "9") and are not read from
        /// a device.
        /// </summary>
        public static string Model
        {
            get { return "Phone"; }
        }

        public static class VERSION
        {
            public static string Release
            {
                get { return "9"; }
            }
        }
    }

    public sealed class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
    }

    public class Handler : Java.Lang.Object
    {
        /// <summary>
        /// The looper is ignored, so every post goes to the UI loop, where Android queues on the
        /// given looper.
        /// </summary>
        public Handler(Looper looper)
        {
        }

        // Runs the action on the UI loop, after what is queued already.
        public bool Post(Action action)
        {
            UiThread.Post(action);
            return true;
        }
    }
}
