// Stand-in for PullToRefresharp (PullToRefresharp.Android, .Android.Views, .Android.Widget): a list
// view the user can pull to refresh. The phone raises RefreshActivated when the user pulls the list;
// the list is then refreshing (IsRefreshing) until the app calls OnRefreshCompleted.
// The list view lives in PullToRefresharp.Android.Widget, as in the library: the app's files import
// both Android.Widget and PullToRefresharp.Android.Views, so a ListView in the latter would make
// their `ListView` ambiguous. Layouts name it pulltorefresharp.android.widget.ListView.
using System;
using Android.Content;
using Android.Util;

namespace PullToRefresharp.Android.Views
{
    public interface IPullToRefresharpView
    {
        event EventHandler RefreshActivated;

        void OnRefreshCompleted();
    }
}

namespace PullToRefresharp.Android.Widget
{
    using PullToRefresharp.Android.Views;

    public class ListView : global::Android.Widget.ListView, IPullToRefresharpView
    {
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // The first handler: a pull (raising RefreshActivated) puts the list in its refreshing state.
            RefreshActivated += (sender, e) => IsRefreshing = true;
        }

        public event EventHandler RefreshActivated;

        public bool IsRefreshing { get; private set; }

        public void OnRefreshCompleted()
        {
            IsRefreshing = false;
        }
    }
}

namespace PullToRefresharp.Android
{
    // Keeps the namespace in the assembly's metadata so that `using PullToRefresharp.Android;`
    // compiles; the app takes nothing from it.
    internal static class NamespaceAnchor
    {
    }
}
