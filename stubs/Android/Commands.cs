// The phone's user side of the runtime: what the device's commands do on the UI loop (the screen
// as text, taps, typing, list rows, scrolling, pull to refresh, tabs, swipes, the back and home
// keys, dialogs, the network switch, a page's full-screen video). stubs/Device reads the commands;
// see its Program.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace PhoneRuntime
{
    public static partial class Phone
    {
        // Runs one command line on the UI loop.
        public static void Execute(string line)
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            UiThread.Post(() => Run(words, line.Trim()));
        }

        static readonly Dictionary<string, int> arity = new Dictionary<string, int>
        {
            { "screen", 1 }, { "tap", 2 }, { "type", -2 }, { "item", 3 }, { "rowtap", 4 }, { "scroll", 3 },
            { "refresh", 2 }, { "tab", 2 }, { "swipe", 2 }, { "back", 1 }, { "dialog", -2 }, { "date", 2 },
            { "online", 1 }, { "offline", 1 }, { "home", 1 }, { "resume", 1 }, { "video", 2 }
        };

        // A negative count is a least count: the last word runs to the end of the line.
        static void Run(string[] w, string line)
        {
            if (!arity.TryGetValue(w[0], out int count) || (count > 0 ? w.Length != count : w.Length < -count))
            {
                Print("ERROR: unknown command: " + line);
                return;
            }
            string rest = string.Join(" ", w.Skip(w[0] == "type" ? 2 : 1));
            int number = w.Length > 2 && int.TryParse(w[2], out int n) ? n : -1;
            switch (w[0])
            {
                case "screen": Screen(); break;
                case "tap": Tap(w[1]); break;
                case "type": Type(w[1], rest); break;
                // The row index is passed as both the position and the id. On Android, a tapped
                // row reports the id that its adapter's GetItemId gives for that position, so ids
                // differ wherever an adapter does not return the position itself.
                case "item": WithRow(w[1], number, (list, row) => list.PerformItemClick(row, number, number)); break;
                case "rowtap": WithRow(w[1], number, (list, row) => Click(Find(row, w[3], list, number), w[3])); break;
                case "scroll": WithList(w[1], list => list.ScrollTo(w[2] == "end" ? int.MaxValue : number)); break;
                case "refresh": WithList(w[1], Refresh); break;
                case "tab": Tab(w[1]); break;
                case "swipe": Swipe(w[1] == "left" ? -1000 : 1000); break;
                case "back": Back(); break;
                case "dialog": DialogButton(rest); break;
                case "date": Date(w[1]); break;
                case "online": Online = true; break;
                case "offline": Online = false; break;
                case "home": PressHome(); break;
                case "resume": ResumeApp(); break;
                case "video": Video(w[1] == "start"); break;
            }
        }

        // The shown page asks for full-screen video, or the shown full-screen video plays to its end.
        static void Video(bool start)
        {
            List<Activity> chain = Chain();
            if (chain.Count == 0 || Blocked())
            {
                return;
            }
            var views = Shown(chain[0].Window.DecorView).Select(s => s.Item1).ToList();
            if (start && views.OfType<WebView>().FirstOrDefault() is WebView web)
            {
                web.ShowVideo();
            }
            else if (!start && views.OfType<VideoView>().FirstOrDefault() is VideoView video)
            {
                video.Complete();
            }
            else
            {
                Print("ERROR: no " + (start ? "web page" : "video") + " on the screen");
            }
        }

        // The activity on top and the children it shows, outermost first.
        static List<Activity> Chain()
        {
            var chain = new List<Activity>();
            for (Activity a = Home ? null : TopActivity; a != null; a = (a as ActivityGroup)?.LocalActivityManager.Current)
            {
                chain.Add(a);
            }
            return chain;
        }

        // Dialogs show over their activity's window, so only those of the activity on top count.
        static IEnumerable<Dialog> ShownDialogs()
        {
            List<Activity> chain = Chain();
            return Dialogs.Where(d => chain.Count > 0 && (!(d.Context is Activity a) || Root(a) == chain[0])).ToList();
        }

        static Activity Root(Activity a)
        {
            return a.Parent == null ? a : Root(a.Parent);
        }

        static Dialog TopDialog()
        {
            return ShownDialogs().LastOrDefault();
        }

        static string IdName(View v)
        {
            return v.Id == View.NoId ? null : Resources.NameOf(v.Id);
        }

        // The views shown on the screen, in drawing order: lists give their rows' views (with the
        // list and row), closed drawers and hidden views give nothing.
        static IEnumerable<Tuple<View, ListView, int>> Shown(View v, ListView list = null, int row = -1)
        {
            if (v.Visibility != ViewStates.Visible)
            {
                yield break;
            }
            yield return Tuple.Create(v, list, row);
            var children = new List<Tuple<View, ListView, int>>();
            if (v is ListView lv)
            {
                List<View> rows = lv.Rows;
                for (int i = 0; i < rows.Count; i++)
                {
                    children.Add(Tuple.Create(rows[i], lv, i));
                }
            }
            else if (v is ViewGroup g)
            {
                children.AddRange(g.Children.Where(c => !(g is DrawerLayout d) || c == g.Children[0] || d.IsDrawerOpen(c)).Select(c => Tuple.Create(c, list, row)));
            }
            foreach (var child in children)
            {
                foreach (var shown in Shown(child.Item1, child.Item2, child.Item3))
                {
                    yield return shown;
                }
            }
        }

        static string Describe(View v)
        {
            var parts = new List<string>();
            if (v is TextView t)
            {
                parts.Add(Quote(t.Text));
                if (!string.IsNullOrEmpty(t.Hint))
                {
                    parts.Add("hint=" + Quote(t.Hint));
                }
            }
            if (v is ImageView image && image.Shown != null)
            {
                parts.Add("image=" + image.Shown);
            }
            if (v is WebView web)
            {
                parts.Add("url=" + (web.Url ?? "-"));
            }
            if (v.Selected)
            {
                parts.Add("selected");
            }
            if (IdName(v) == null && (parts.Count == 0 || parts[0] == "\"\""))
            {
                return null;
            }
            return (IdName(v) ?? "-") + " " + v.GetType().Name + (parts.Count == 0 ? "" : " " + string.Join(" ", parts));
        }

        // A row as one line of its shown views: id="text" or id=[image] (with the height the app set).
        static string RowText(View row)
        {
            var parts = new List<string>();
            foreach (var shown in Shown(row))
            {
                View v = shown.Item1;
                string id = IdName(v) ?? "-";
                if (v is TextView t && t.Text != "")
                {
                    parts.Add(id + "=" + Quote(t.Text));
                }
                else if (v is ImageView image && image.Shown != null)
                {
                    parts.Add(id + "=[" + image.Shown + "]" + (image.LayoutParameters?.Height > 0 ? " height=" + image.LayoutParameters.Height : ""));
                }
            }
            return string.Join(" ", parts);
        }

        static string DescribeDialog(Dialog dialog)
        {
            string text = "DIALOG " + dialog.GetType().Name;
            if (dialog is DatePickerDialog picker)
            {
                text += " date=" + new DateTime(picker.DatePicker.Year, picker.DatePicker.Month + 1, picker.DatePicker.DayOfMonth).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            if (dialog is AlertDialog alert)
            {
                if (alert.Title != null) text += " title=" + Quote(alert.Title);
                if (alert.Message != null) text += " message=" + Quote(alert.Message);
                foreach (var button in alert.buttons)
                {
                    text += " " + ButtonName(button.Key) + "=" + Quote(button.Value.Key);
                }
            }
            return text;
        }

        static string ButtonName(int which)
        {
            return which == -1 ? "positive" : which == -2 ? "negative" : "neutral";
        }

        static void Screen()
        {
            List<Activity> chain = Chain();
            if (chain.Count == 0)
            {
                Print("SCREEN launcher");
                Print("END");
                return;
            }
            Print("SCREEN " + string.Join("/", chain.Select(a => a.GetType().Name)) + " title=" + Quote(chain[0].Title));
            ListView inList = null;
            foreach (var shown in Shown(chain[0].Window.DecorView))
            {
                View v = shown.Item1;
                if (shown.Item2 != null)
                {
                    if (shown.Item2 != inList)
                    {
                        inList = shown.Item2;
                        int adapterRows = inList.Adapter == null ? 0 : inList.Adapter.Count;
                        for (int i = 0; i < inList.Rows.Count; i++)
                        {
                            string kind = i < inList.HeaderCount ? " header" : i >= inList.HeaderCount + adapterRows ? " footer" : "";
                            Print("ROW " + (IdName(inList) ?? "-") + " " + i + kind + ": " + RowText(inList.Rows[i]));
                        }
                    }
                    continue;
                }
                if (v.ParentView is DrawerLayout drawers && v != drawers.Children[0])
                {
                    Print("DRAWER " + (IdName(v) ?? "-") + " open");
                }
                if (v is ListView list)
                {
                    Print("LIST " + (IdName(list) ?? "-") + " " + list.GetType().Name + " rows=" + list.Rows.Count + " first=" + list.FirstVisible);
                }
                else if (v is TabHost tabs)
                {
                    Print("TABS current=" + tabs.CurrentTabTag + " tags=" + string.Join(",", tabs.Tabs.Select(t => t.Tag)));
                }
                else if (Describe(v) != null)
                {
                    Print("VIEW " + Describe(v));
                }
            }
            foreach (Dialog dialog in ShownDialogs())
            {
                Print(DescribeDialog(dialog));
            }
            Print("END");
        }

        // The first shown view with this id name, under root (the screen when null).
        static Tuple<View, ListView, int> Find(View root, string id, ListView list = null, int row = -1)
        {
            if (root == null)
            {
                List<Activity> chain = Chain();
                if (chain.Count == 0)
                {
                    return null;
                }
                root = chain[0].Window.DecorView;
            }
            return Shown(root, list, row).FirstOrDefault(s => IdName(s.Item1) == id);
        }

        // The tapped view, or the nearest one above it in its row or window that takes clicks;
        // a row nobody takes is an item click of its list.
        static void Click(Tuple<View, ListView, int> target, string id)
        {
            if (target == null)
            {
                Print("ERROR: no view " + id + " on the screen");
                return;
            }
            ListView list = target.Item2;
            for (View v = target.Item1; v != null && v != list; v = v.ParentView)
            {
                if (v.Clickable)
                {
                    v.PerformClick();
                    return;
                }
            }
            if (list != null)
            {
                // As with the item command, the row index also serves as the item id. Android
                // would take the id from the adapter's GetItemId instead.
                list.PerformItemClick(list.Rows[target.Item3], target.Item3, target.Item3);
            }
        }

        static bool Blocked()
        {
            Dialog dialog = TopDialog();
            if (dialog != null)
            {
                Print("ERROR: a dialog is in front: " + DescribeDialog(dialog));
            }
            return dialog != null;
        }

        static void Tap(string id)
        {
            if (TopDialog() is AlertDialog alert && id.StartsWith("button") && alert.buttons.ContainsKey(-(id[id.Length - 1] - '0')))
            {
                alert.Click(-(id[id.Length - 1] - '0'));
            }
            else if (!Blocked())
            {
                Click(Find(null, id), id);
            }
        }

        static void Type(string id, string text)
        {
            if (Blocked())
            {
                return;
            }
            if (Find(null, id)?.Item1 is TextView view)
            {
                view.Text = text;
            }
            else
            {
                Print("ERROR: no text field " + id + " on the screen");
            }
        }

        static void WithList(string id, Action<ListView> action)
        {
            if (Blocked())
            {
                return;
            }
            if (Find(null, id)?.Item1 is ListView list)
            {
                action(list);
            }
            else
            {
                Print("ERROR: no list " + id + " on the screen");
            }
        }

        static void WithRow(string id, int row, Action<ListView, View> action)
        {
            WithList(id, list =>
            {
                if (row >= 0 && row < list.Rows.Count)
                {
                    action(list, list.Rows[row]);
                }
                else
                {
                    Print("ERROR: list " + id + " has no row " + row);
                }
            });
        }

        // The user pulls the list down: its RefreshActivated event is raised.
        static void Refresh(ListView list)
        {
            for (Type t = list.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField("RefreshActivated", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    ((EventHandler)field.GetValue(list))?.Invoke(list, EventArgs.Empty);
                    return;
                }
            }
            Print("ERROR: list " + IdName(list) + " cannot be pulled to refresh");
        }

        static void Tab(string tag)
        {
            List<Activity> chain = Chain();
            var host = chain.Count == 0 ? null : Shown(chain[0].Window.DecorView).Select(s => s.Item1).OfType<TabHost>().FirstOrDefault();
            if (Blocked())
            {
                return;
            }
            if (host == null || !host.Tabs.Any(t => t.Tag == tag))
            {
                Print("ERROR: no tab " + tag + " on the screen");
                return;
            }
            host.SetCurrentTabByTag(tag);
        }

        // A down then an up with the speed: the innermost activity first, then its parents.
        static void Swipe(float velocityX)
        {
            if (Blocked())
            {
                return;
            }
            var down = new MotionEvent(MotionEventActions.Down, 0);
            foreach (Activity a in Enumerable.Reverse(Chain()))
            {
                // The down goes straight to each activity's OnTouchEvent, innermost activity
                // first, and the up goes only to the activity that took the down. On Android, an
                // activity's OnTouchEvent sees a touch only when no view in its window consumed
                // it, so here no view ever gets the swipe.
                if (a.OnTouchEvent(down))
                {
                    a.OnTouchEvent(new MotionEvent(MotionEventActions.Up, velocityX));
                    return;
                }
            }
        }

        // The key goes to a shown dialog, else to the activity holding the focus: the innermost
        // one showing a text field or web page, or the top one (also while a drawer is open).
        static void Back()
        {
            Dialog dialog = TopDialog();
            if (dialog != null)
            {
                if (dialog.cancelable)
                {
                    dialog.Dismiss();
                }
                return;
            }
            List<Activity> chain = Chain();
            if (chain.Count == 0)
            {
                return;
            }
            var decors = new HashSet<View>(chain.Select(a => a.Window.DecorView));
            bool drawerOpen = Shown(chain[0].Window.DecorView).Any(s => s.Item1.ParentView is DrawerLayout d && s.Item1 != d.Children[0]);
            Activity target = drawerOpen ? chain[0] : chain.LastOrDefault(a => Own(a.Window.DecorView, decors).Any(v => v is EditText || v is WebView)) ?? chain[0];
            for (Activity a = target; a != null; a = a.Parent)
            {
                // The Back key goes straight to OnKeyDown and then OnKeyUp, moving up through
                // parent activities until one returns true. On Android, the window's focused views
                // get the key first, and an activity's OnKeyDown runs only when none of them
                // handled it.
                if (a.OnKeyDown(Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back)))
                {
                    a.OnKeyUp(Keycode.Back, new KeyEvent(KeyEventActions.Up, Keycode.Back));
                    return;
                }
            }
        }

        // An activity's own shown views, without the windows of its children.
        static IEnumerable<View> Own(View v, HashSet<View> decors)
        {
            if (v.Visibility != ViewStates.Visible)
            {
                yield break;
            }
            yield return v;
            if (v is ViewGroup g && !(v is ListView))
            {
                foreach (View child in g.Children.Where(c => !decors.Contains(c)))
                {
                    foreach (View own in Own(child, decors))
                    {
                        yield return own;
                    }
                }
            }
        }

        static void DialogButton(string name)
        {
            var alert = TopDialog() as AlertDialog;
            int which = name == "positive" ? -1 : name == "negative" ? -2 : name == "neutral" ? -3
                : alert == null ? 0 : alert.buttons.FirstOrDefault(b => string.Equals(b.Value.Key, name, StringComparison.OrdinalIgnoreCase)).Key;
            if (alert == null || !alert.buttons.ContainsKey(which))
            {
                Print("ERROR: no dialog button " + name);
                return;
            }
            alert.Click(which);
        }

        static void Date(string text)
        {
            if (!(TopDialog() is DatePickerDialog picker) || !DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
            {
                Print("ERROR: no date picker for " + text);
                return;
            }
            picker.DatePicker.UpdateDate(date.Year, date.Month - 1, date.Day);
            // One command both sets the date and presses the positive button (-1), as if the user
            // picked the day and then confirmed it.
            picker.Click(-1);
        }

        static void PressHome()
        {
            if (!Home)
            {
                Home = true;
                Print("ACTIVITY: launcher");
                if (TopActivity != null)
                {
                    Pause(TopActivity);
                }
            }
        }

        // The user opens the app again: its task comes back, or with no activity left the
        // launcher activity starts anew.
        static void ResumeApp()
        {
            bool wasHome = Home;
            Home = false;
            if (TopActivity == null)
            {
                Launch(new Dictionary<string, string>(), null);
            }
            else if (wasHome)
            {
                Resume(TopActivity);
            }
        }
    }
}
