// Stand-in for Mono.Android's view system (Android.Views): views and view groups, the layout
// inflater, windows, menus, key and touch events and the gesture detector.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Util;
using PhoneRuntime;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public enum WindowFeatures
    {
        NoTitle = 1,
        ActionBar = 8
    }

    public enum Keycode
    {
        Back = 4
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1
    }

    public class KeyEvent : Java.Lang.Object
    {
        /// <summary>
        /// The action and key code are dropped, where the real event keeps and reports them.
        /// </summary>
        public KeyEvent(KeyEventActions action, Keycode code)
        {
        }
    }

    public class MotionEvent : Java.Lang.Object
    {
        internal MotionEvent(MotionEventActions action, float velocityX)
        {
            Action = action;
            VelocityX = velocityX;
        }

        public MotionEventActions Action { get; private set; }

        // The speed the finger left the screen with (the phone's swipe sets it).
        internal float VelocityX { get; private set; }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    public interface IMenu
    {
        void RemoveItem(int id);
    }

    public class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            DecorView = new Android.Widget.FrameLayout(context);
        }

        public ViewGroup DecorView { get; private set; }
    }

    // A down then an up with a speed is a fling.
    public class GestureDetector : Java.Lang.Object
    {
        readonly IOnGestureListener listener;
        MotionEvent down;

        public GestureDetector(IOnGestureListener listener)
        {
            this.listener = listener;
        }

        public bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Down)
            {
                down = e;
                return listener.OnDown(e);
            }
            // Any later event with a horizontal speed above 50 counts as a fling, with a vertical
            // speed of 0; Android flings only on the finger's up and compares both speeds with the
            // system's minimum fling speed.
            return down != null && Math.Abs(e.VelocityX) > 50 && listener.OnFling(down, e, e.VelocityX, 0);
        }

        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
            void OnLongPress(MotionEvent e);
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
            void OnShowPress(MotionEvent e);
            bool OnSingleTapUp(MotionEvent e);
        }
    }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyle) : this(context)
        {
        }

        public Context Context { get; private set; }

        public int Id { get; set; } = NoId;

        public ViewStates Visibility { get; set; }

        public Java.Lang.Object Tag { get; set; }

        public bool Selected { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        internal ViewGroup ParentView { get; set; }

        public int Top { get; internal set; }

        public int Bottom { get; internal set; }

        public int Height
        {
            get { return Bottom - Top; }
        }

        public event EventHandler Click;

        internal bool Clickable
        {
            get { return Click != null; }
        }

        public virtual bool PerformClick()
        {
            if (Click == null)
            {
                return false;
            }
            Click(this, EventArgs.Empty);
            return true;
        }

        public View FindViewById(int id)
        {
            return FindViewTraversal(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewTraversal(id);
        }

        internal virtual View FindViewTraversal(int id)
        {
            return Id == id ? this : null;
        }

        /// <summary>
        /// Padding and backgrounds are neither stored nor drawn here.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        public void SetBackgroundResource(int resid)
        {
        }

        public void SetBackgroundColor(Color color)
        {
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));
        }

        /// <summary>
        /// Measured sizes are not kept, so measuring leaves nothing a caller can read.
        /// </summary>
        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
        }

        public void Layout(int l, int t, int r, int b)
        {
            // Only top and bottom are stored, and OnLayout is always told that the frame changed.
            Top = t;
            Bottom = b;
            OnLayout(true, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        public static class MeasureSpec
        {
            public static int GetSize(int measureSpec)
            {
                return measureSpec & 0x3fffffff;
            }
        }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public virtual int ChildCount
        {
            get { return Children.Count; }
        }

        // The child holding the focus (set by the web view stand-in for its video frame).
        public View FocusedChild { get; internal set; }

        public virtual View GetChildAt(int index)
        {
            return index >= 0 && index < Children.Count ? Children[index] : null;
        }

        public void AddView(View child)
        {
            // A child that already has a parent is moved here; Android throws instead and needs
            // the child removed first.
            if (child.ParentView != null)
            {
                child.ParentView.RemoveView(child);
            }
            Children.Add(child);
            child.ParentView = this;
        }

        public void AddView(View child, LayoutParams @params)
        {
            child.LayoutParameters = @params;
            AddView(child);
        }

        public void RemoveView(View view)
        {
            if (Children.Remove(view))
            {
                view.ParentView = null;
            }
        }

        public void RemoveAllViews()
        {
            foreach (View child in Children.ToList())
            {
                RemoveView(child);
            }
        }

        internal override View FindViewTraversal(int id)
        {
            return base.FindViewTraversal(id) ?? Children.Select(c => c.FindViewTraversal(id)).FirstOrDefault(v => v != null);
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                // Width is not kept; only the height is.
                Height = height;
            }

            public int Height { get; set; }
        }
    }

    public class SurfaceView : View
    {
        public SurfaceView(Context context) : base(context)
        {
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;

        LayoutInflater(Context context)
        {
            this.context = context;
        }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        // Attached to root, the root is returned, as on Android.
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            View view = Inflater.Inflate(context, resource);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }
    }
}
