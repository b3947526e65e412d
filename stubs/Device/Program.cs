// The phone and its user (stands in for an Android device): starts the app as Android does, then
// reads one command a line from stdin and, after each, waits until the app is idle (nothing
// queued on the UI loop, no async void pending; after 20 s it prints TIMEOUT and goes on).
//
// Usage: Device [--data DIR] [--extra key=value]... [--activity ClassName] [--run Dll:Type.Method]
//   --data DIR            the phone's data folder (default ./.data/device): files/, shared_prefs/
//   --extra key=value     an extra of the launch intent (e.g. google.message_id=1); repeatable
//   --activity Class      start this activity instead of the launcher one (as `am start`)
//   --run Dll:Type.Method call that public static method of that assembly before the app starts
//                         (for TEST code only, e.g. to add a test purchase to the billing stand-in)
//
// Commands:
//   screen                print the screen (format below)
//   tap ID                click the shown view with id name ID (a dialog's buttons: button1/2/3)
//   type ID TEXT          set the text of text field ID
//   item LIST N           click row N of list LIST (header rows counted, as on Android)
//   rowtap LIST N ID      click view ID inside row N of list LIST
//   scroll LIST end|N     scroll LIST so the last row (or row N) shows; raises its scroll events
//   refresh LIST          pull LIST down to refresh (its RefreshActivated event)
//   tab TAG               show the tab TAG
//   swipe left|right      fling over the screen (velocity -1000 / +1000)
//   back                  the back key
//   dialog BUTTON         press positive|negative|neutral, or the button with that text
//   date YYYY-MM-DD       set the shown date picker's date and press OK
//   online | offline      switch the network (offline: no active network, HTTP calls fail)
//   video start|end       the shown web page asks for full-screen video (its chrome client's
//                         OnShowCustomView with a frame holding a VideoView) / that video ends
//   home | resume         the launcher comes on top / the app comes back (or starts again)
//   wait MS               let MS milliseconds pass
//   quit                  end the device
//
// Screen format (one item a line, texts in double quotes with \" \\ \n escapes):
//   SCREEN <Activity>[/<child activity>...] title="<title>"     (or SCREEN launcher)
//   VIEW <id|-> <Type> ["text"] [hint="..."] [image=<drawable name|url>] [url=<page>] [selected]
//   TABS current=<tag> tags=<tag>,<tag>,...
//   DRAWER <id> open
//   LIST <id> <Type> rows=<n> first=<first visible row>
//   ROW <list id> <n>[ header| footer]: <id|->="text" <id|->=[image][ height=<px the app set>] ...
//   DIALOG <Type> [date=YYYY-MM-DD] [title="..."] [message="..."] [positive="..."] [negative="..."] [neutral="..."]
//   END
// Other lines print as they happen: ACTIVITY: <class> (an activity comes on top; "launcher"),
// TOAST:, LOG:, INTENT:, WEB:, CRASH: (the app died: the device ends), ERROR: (a command the
// screen cannot take), TIMEOUT, and the app's and libraries' own lines.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using PhoneRuntime;

namespace Device
{
    public static class Program
    {
        static readonly TimeSpan IdleTimeout = TimeSpan.FromSeconds(20);

        public static int Main(string[] args)
        {
            string data = Path.Combine(".data", "device");
            string activity = null;
            string run = null;
            var extras = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--data": data = args[i + 1]; break;
                    case "--activity": activity = args[i + 1]; break;
                    case "--run": run = args[i + 1]; break;
                    case "--extra":
                        int eq = args[i + 1].IndexOf('=');
                        extras[args[i + 1].Substring(0, eq)] = args[i + 1].Substring(eq + 1);
                        break;
                    default:
                        Console.Error.WriteLine("unknown option " + args[i]);
                        return 2;
                }
            }

            if (run != null)
            {
                int colon = run.LastIndexOf(':'), dot = run.LastIndexOf('.');
                Assembly.LoadFrom(run.Substring(0, colon)).GetType(run.Substring(colon + 1, dot - colon - 1)).GetMethod(run.Substring(dot + 1)).Invoke(null, null);
            }
            Phone.Start(Assembly.Load("com.lorvetec.app"), data);
            Phone.Launch(extras, activity);
            WaitIdle();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                if (words[0] == "quit")
                {
                    break;
                }
                if (words[0] == "wait" && words.Length == 2 && int.TryParse(words[1], out int ms))
                {
                    Thread.Sleep(ms);
                }
                else
                {
                    Phone.Execute(line);
                }
                WaitIdle();
            }
            return 0;
        }

        static void WaitIdle()
        {
            if (!UiThread.WaitIdle(IdleTimeout))
            {
                Phone.Print("TIMEOUT");
            }
        }
    }
}
