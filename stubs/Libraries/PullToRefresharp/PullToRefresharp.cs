// Stand-in for PullToRefresharp (PullToRefresharp.Android, .Android.Views, .Android.Widget): a list
// view the user can pull to refresh. The phone raises RefreshActivated when the user pulls the list;
// the app calls OnRefreshCompleted when its list is loaded again.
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
        }

        public event EventHandler RefreshActivated;

        public void OnRefreshCompleted()
        {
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
