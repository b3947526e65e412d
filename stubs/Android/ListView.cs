// Stand-in for Mono.Android's adapter views (Android.Widget): list views with adapters, header
// and footer rows, item clicks and scroll events. A list shows its rows in a screen of fixed
// height (8 rows of 200 px in 1600 px); the phone's "scroll" moves the first visible row.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using PhoneRuntime;

namespace Android.Widget
{
    public enum ScrollState
    {
        Idle = 0,
        TouchScroll = 1
    }

    public interface IListAdapter
    {
        int Count { get; }
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        internal event Action Changed;

        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged()
        {
            Changed?.Invoke();
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public IOnItemClickListener OnItemClickListener { get; set; }

        public bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null && OnItemClickListener == null)
            {
                return false;
            }
            ItemClick?.Invoke(this, new ItemClickEventArgs(position));
            OnItemClickListener?.OnItemClick(this, view, position, id);
            return true;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; private set; }
        }

        public interface IOnItemClickListener
        {
            void OnItemClick(AdapterView parent, View view, int position, long id);
        }
    }

    public abstract class AbsListView : AdapterView
    {
        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<ScrollEventArgs> Scroll;

        public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;

        /// <summary>
        /// Scroll is raised only through ScrollTo here. Android also calls the scroll listener when
        /// it is set and after the list lays out its rows.
        /// </summary>
        internal void RaiseScroll(int firstVisibleItem, int visibleItemCount, int totalItemCount)
        {
            ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(ScrollState.TouchScroll));
            Scroll?.Invoke(this, new ScrollEventArgs(firstVisibleItem, visibleItemCount, totalItemCount));
            ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(ScrollState.Idle));
        }

        public class ScrollEventArgs : EventArgs
        {
            public ScrollEventArgs(int firstVisibleItem, int visibleItemCount, int totalItemCount)
            {
                FirstVisibleItem = firstVisibleItem;
                VisibleItemCount = visibleItemCount;
                TotalItemCount = totalItemCount;
            }

            public int FirstVisibleItem { get; private set; }

            public int VisibleItemCount { get; private set; }

            public int TotalItemCount { get; private set; }
        }

        public class ScrollStateChangedEventArgs : EventArgs
        {
            public ScrollStateChangedEventArgs(ScrollState scrollState)
            {
                ScrollState = scrollState;
            }

            public ScrollState ScrollState { get; private set; }
        }
    }

    // Rows are header views, then the adapter's views, then footer views, as Android counts them.
    // The adapter is asked for its views on the UI loop after each change (a layout pass).
    public class ListView : AbsListView
    {
        internal const int RowHeight = 200;
        internal const int RowsOnScreen = 8;

        readonly List<View> headers = new List<View>();
        readonly List<View> footers = new List<View>();
        List<View> adapterViews = new List<View>();
        List<View> rows = new List<View>();
        IListAdapter adapter;
        bool dirty;
        int first;

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Bottom = RowHeight * RowsOnScreen;
        }

        public IListAdapter Adapter
        {
            // Gives back the adapter as it was set. Android's ListView returns a
            // HeaderViewListAdapter wrapping it once header or footer views have been added.
            get { return adapter; }
            set
            {
                if (adapter is BaseAdapter old)
                {
                    old.Changed -= RequestLayout;
                }
                adapter = value;
                if (adapter is BaseAdapter added)
                {
                    added.Changed += RequestLayout;
                }
                adapterViews = new List<View>();
                first = 0;
                RequestLayout();
            }
        }

        internal int HeaderCount
        {
            get { return headers.Count; }
        }

        internal int FirstVisible
        {
            get { return first; }
        }

        internal List<View> Rows
        {
            get
            {
                if (dirty)
                {
                    LayoutRows();
                }
                return rows;
            }
        }

        public override int ChildCount
        {
            get { return Math.Max(0, Math.Min(RowsOnScreen, Rows.Count - first)); }
        }

        public override View GetChildAt(int index)
        {
            if (index < 0 || index >= ChildCount)
            {
                return null;
            }
            View row = Rows[first + index];
            row.Top = index * RowHeight;
            row.Bottom = row.Top + RowHeight;
            return row;
        }

        public void AddHeaderView(View v)
        {
            headers.Add(v);
            RequestLayout();
        }

        public void AddFooterView(View v)
        {
            footers.Add(v);
            RequestLayout();
        }

        public bool RemoveFooterView(View v)
        {
            bool removed = footers.Remove(v);
            RequestLayout();
            return removed;
        }

        public void SetSelectionFromTop(int position, int y)
        {
            // The y offset is ignored, and the row simply becomes the first visible one. Android
            // places the row y pixels below the list's top edge.
            first = Math.Max(0, Math.Min(position, Rows.Count - 1));
        }

        public void SmoothScrollToPosition(int position)
        {
            // Jumps at once and puts the row at the top. Android animates the scroll and moves
            // only until the row is visible.
            SetSelectionFromTop(position, 0);
        }

        // The phone's scroll: the given row becomes the first visible one.
        internal void ScrollTo(int position)
        {
            SetSelectionFromTop(Math.Min(position, Rows.Count - RowsOnScreen), 0);
            RaiseScroll(first, ChildCount, Rows.Count);
        }

        void RequestLayout()
        {
            if (!dirty)
            {
                dirty = true;
                UiThread.Post(() =>
                {
                    if (dirty)
                    {
                        LayoutRows();
                    }
                });
            }
        }

        void LayoutRows()
        {
            dirty = false;
            var views = new List<View>();
            int count = adapter == null ? 0 : adapter.Count;
            for (int position = 0; position < count; position++)
            {
                // Every position is asked for a view, not only the visible ones as on Android. The
                // convert view offered is the one last built for the same position, not a recycled
                // scrap view.
                views.Add(adapter.GetView(position, position < adapterViews.Count ? adapterViews[position] : null, this));
            }
            adapterViews = views;
            rows = headers.Concat(views).Concat(footers).ToList();
            foreach (View row in rows)
            {
                row.ParentView = this;
            }
            first = Math.Max(0, Math.Min(first, rows.Count - 1));
        }
    }
}
