// Stand-in for HockeyApp (HockeyApp, HockeyApp.Android, HockeyApp.Android.Metrics): crash
// reporting registration (logged) and the trace writer, which writes each exception it is given
// to a file under the app's files folder (files/traces) and prints the file's path.
using System;
using System.Globalization;
using System.IO;
using Android.Content;
using Android.Util;

namespace HockeyApp
{
    public static class CrashManager
    {
        public static void Register(Context context, string appIdentifier)
        {
            Log.Info("HockeyApp", "CrashManager registered for app " + appIdentifier);
        }
    }

    public static class TraceWriter
    {
        static string tracesFolder;

        public static void Initialize()
        {
            tracesFolder = Path.Combine(global::Android.App.Application.Context.FilesDir.AbsolutePath, "traces");
            Directory.CreateDirectory(tracesFolder);
        }

        public static void WriteTrace(object exception)
        {
            if (tracesFolder == null)
            {
                Initialize();
            }
            string stamp = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fffffff", CultureInfo.InvariantCulture);
            string path = Path.Combine(tracesFolder, stamp + ".stacktrace");
            for (int n = 2; File.Exists(path); n++)
            {
                path = Path.Combine(tracesFolder, stamp + "-" + n + ".stacktrace");
            }
            File.WriteAllText(path, Convert.ToString(exception, CultureInfo.InvariantCulture));
            Console.WriteLine("TRACE: " + path);
        }
    }
}

namespace HockeyApp.Android
{
    // Keeps the namespace in the assembly's metadata so that `using HockeyApp.Android;` compiles;
    // the app takes nothing from it.
    internal static class NamespaceAnchor
    {
    }
}

namespace HockeyApp.Android.Metrics
{
    // Keeps the namespace in the assembly's metadata so that `using HockeyApp.Android.Metrics;`
    // compiles; the app takes nothing from it.
    internal static class NamespaceAnchor
    {
    }
}
