// Stand-in for Mono.Android's widgets (Android.Widget), text (Android.Text), graphics
// (Android.Graphics, Android.Graphics.Drawables) and media (Android.Media) as the app uses them.
using System;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Util;
using Android.Views;
using PhoneRuntime;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        // "#RRGGBB" or "#AARRGGBB".
        public static Color ParseColor(string colorString)
        {
            // Only hex forms parse. A color name such as "red", which Android accepts, gives a
            // FormatException here.
            uint value = uint.Parse(colorString.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return new Color((int)(colorString.Length == 7 ? value | 0xff000000 : value));
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public virtual int IntrinsicWidth
        {
            // Fixed at 100 pixels for every drawable, where Android's base drawable reports -1,
            // meaning no intrinsic size.
            get { return 100; }
        }

        public virtual int IntrinsicHeight
        {
            get { return 100; }
        }
    }
}

namespace Android.Media
{
    public enum MediaError
    {
    }

    public class MediaPlayer : Java.Lang.Object
    {
        public interface IOnPreparedListener
        {
            void OnPrepared(MediaPlayer mp);
        }

        public interface IOnCompletionListener
        {
            void OnCompletion(MediaPlayer mp);
        }

        public interface IOnErrorListener
        {
            bool OnError(MediaPlayer mp, MediaError what, int extra);
        }
    }
}

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    public static class Html
    {
        sealed class Spanned : Java.Lang.Object, ISpanned
        {
            readonly string text;

            public Spanned(string text)
            {
                this.text = text;
            }

            public override string ToString()
            {
                return text;
            }
        }

        // The text the markup shows: tags dropped, entities decoded.
        public static ISpanned FromHtml(string source)
        {
            // Every tag is dropped, so no style is kept and <br> or <p> gives no line break,
            // unlike Android, which keeps the formatting as spans.
            return new Spanned(WebUtility.HtmlDecode(Regex.Replace(source, "<[^>]*>", "")));
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    // A toast prints one "TOAST: text" line when shown.
    public class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            // The context and duration are ignored; the toast is printed when shown and never put
            // on a screen.
            return new Toast(text);
        }

        public void Show()
        {
            Phone.Print("TOAST: " + Phone.OneLine(text.TrimEnd()));
        }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public string Text { get; set; } = "";

        public Java.Lang.ICharSequence TextFormatted
        {
            get { return new Java.Lang.JavaString(Text); }
            // Spans are lost, because only the value's string is kept.
            set { Text = value == null ? "" : value.ToString(); }
        }

        internal string Hint { get; set; }

        public void SetText(string text, BufferType type)
        {
            Text = text;
        }

        public void SetTextColor(Color color)
        {
        }

        public enum BufferType
        {
            Normal = 0
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    // Remembers what it shows: a drawable's name or the address of a picture.
    public class ImageView : View
    {
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal string Shown { get; private set; }

        public Drawable Drawable
        {
            // Each read gives a new Drawable, so two reads are never the same object, as they are
            // on Android.
            get { return Shown == null ? null : new Drawable(); }
        }

        public void SetImageResource(int resId)
        {
            Shown = resId == 0 ? null : Phone.Resources.NameOf(resId);
        }

        public void SetImageURI(Android.Net.Uri uri)
        {
            Shown = uri == null ? null : uri.ToString();
        }

        public void SetImageDrawable(Drawable drawable)
        {
            Shown = drawable == null ? null : "drawable";
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    // Plays nothing; the phone's `video end` command makes it reach its end.
    public class VideoView : SurfaceView
    {
        MediaPlayer.IOnCompletionListener completion;

        public VideoView(Context context) : base(context)
        {
        }

        public void SetOnPreparedListener(MediaPlayer.IOnPreparedListener l)
        {
        }

        public void SetOnCompletionListener(MediaPlayer.IOnCompletionListener l)
        {
            completion = l;
        }

        internal void Complete()
        {
            completion?.OnCompletion(new MediaPlayer());
        }

        public void SetOnErrorListener(MediaPlayer.IOnErrorListener l)
        {
        }
    }

    // Keeps its date within MaxDate. Months count from 0, as on Android.
    public class DatePicker : FrameLayout
    {
        long maxDate = long.MaxValue;

        public DatePicker(Context context) : base(context)
        {
        }

        public int Year { get; private set; }

        public int Month { get; private set; }

        public int DayOfMonth { get; private set; }

        // Milliseconds since 1970-01-01 UTC.
        public long MaxDate
        {
            get { return maxDate; }
            set
            {
                maxDate = value;
                UpdateDate(Year, Month, DayOfMonth);
            }
        }

        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            var date = new DateTime(year, month + 1, dayOfMonth);
            var max = DateTime.UnixEpoch.AddMilliseconds(Math.Min(maxDate, 253402214400000L)).Date;
            if (date > max)
            {
                date = max;
            }
            Year = date.Year;
            Month = date.Month - 1;
            DayOfMonth = date.Day;
        }
    }

    public class TabWidget : LinearLayout
    {
        public TabWidget(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    // Each tab runs an activity through the host's LocalActivityManager; its window is shown in
    // the tabcontent frame. The first tab is opened as soon as it is added.
    public class TabHost : FrameLayout
    {
        readonly System.Collections.Generic.List<TabSpec> tabs = new System.Collections.Generic.List<TabSpec>();
        Android.App.LocalActivityManager manager;
        int current = -1;

        public TabHost(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public TabWidget TabWidget
        {
            get { return FindViewById<TabWidget>(Android.Resource.Id.Tabs); }
        }

        internal System.Collections.Generic.List<TabSpec> Tabs
        {
            get { return tabs; }
        }

        public int CurrentTab
        {
            get { return current; }
            set
            {
                if (value == current || value < 0 || value >= tabs.Count)
                {
                    return;
                }
                current = value;
                TabSpec tab = tabs[value];
                Android.Views.Window window = manager.StartActivity(tab.Tag, tab.Content);
                FrameLayout content = FindViewById<FrameLayout>(Android.Resource.Id.Tabcontent);
                content.RemoveAllViews();
                if (window != null)
                {
                    content.AddView(window.DecorView);
                }
            }
        }

        public string CurrentTabTag
        {
            get { return current < 0 ? null : tabs[current].Tag; }
        }

        public void Setup(Android.App.LocalActivityManager activityGroup)
        {
            manager = activityGroup;
        }

        public TabSpec NewTabSpec(string tag)
        {
            return new TabSpec(tag);
        }

        public void AddTab(TabSpec tabSpec)
        {
            int index = tabs.Count;
            tabs.Add(tabSpec);
            TabWidget.AddView(tabSpec.Indicator);
            tabSpec.Indicator.Click += (sender, e) => CurrentTab = index;
            if (current == -1)
            {
                CurrentTab = 0;
            }
        }

        public void SetCurrentTabByTag(string tag)
        {
            CurrentTab = tabs.FindIndex(t => t.Tag == tag);
        }

        public class TabSpec : Java.Lang.Object
        {
            internal TabSpec(string tag)
            {
                Tag = tag;
            }

            public string Tag { get; private set; }

            internal View Indicator { get; private set; }

            internal Intent Content { get; private set; }

            public TabSpec SetIndicator(View view)
            {
                Indicator = view;
                return this;
            }

            public TabSpec SetContent(Intent intent)
            {
                Content = intent;
                return this;
            }
        }
    }
}
