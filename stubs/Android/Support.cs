// Stand-in for the Android support libraries (Android.Support.V4.*, Android.Support.V7.App) and
// the framework resource ids (Android.Resource) and manifest class (Android.Manifest).
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Support.V4.Widget;
using Android.Util;

namespace Android
{
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Tabcontent = 0x01020011;
            public const int Tabhost = 0x01020012;
            public const int Tabs = 0x01020013;
            public const int Title = 0x01020016;
            public const int Home = 0x0102002c;
        }
    }

    public sealed class Manifest
    {
    }
}

namespace Android.Support.V4.Widget
{
    // The first child is the content; every later child is a drawer, closed at first.
    public class DrawerLayout : Android.Views.ViewGroup
    {
        readonly System.Collections.Generic.HashSet<Android.Views.View> open = new System.Collections.Generic.HashSet<Android.Views.View>();
        IDrawerListener listener;

        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public bool IsDrawerOpen(Android.Views.View drawer)
        {
            return open.Contains(drawer);
        }

        public void OpenDrawer(Android.Views.View drawer)
        {
            // The listener is called at once here; Android calls it when the drawer's slide has
            // settled.
            if (open.Add(drawer) && listener != null)
            {
                listener.OnDrawerOpened(drawer);
            }
        }

        public void CloseDrawer(Android.Views.View drawer)
        {
            if (open.Remove(drawer) && listener != null)
            {
                listener.OnDrawerClosed(drawer);
            }
        }

        public void SetDrawerListener(IDrawerListener listener)
        {
            this.listener = listener;
        }

        public interface IDrawerListener
        {
            void OnDrawerOpened(Android.Views.View drawerView);
            void OnDrawerClosed(Android.Views.View drawerView);
        }
    }
}

namespace Android.Support.V4.App
{
    public class ActionBarDrawerToggle : Java.Lang.Object, DrawerLayout.IDrawerListener
    {
        /// <summary>
        /// Every argument is ignored, and no drawer indicator is drawn on the home button.
        /// </summary>
        public ActionBarDrawerToggle(Activity activity, DrawerLayout drawerLayout, int drawerImageRes, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
        }

        public virtual void OnDrawerOpened(Android.Views.View drawerView)
        {
        }

        public virtual void OnDrawerClosed(Android.Views.View drawerView)
        {
        }

        public void SyncState()
        {
        }

        // The toggle takes the action bar's home button.
        public bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {
            // Only reports the home button as handled; the Android toggle also opens the drawer
            // there, or closes it when open.
            return item != null && item.ItemId == Android.Resource.Id.Home;
        }

        public void OnConfigurationChanged(Configuration newConfig)
        {
        }
    }
}

// Namespaces the app imports without using a type of theirs; a type keeps each one in the metadata.
namespace Android.Provider
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Android.Text.Method
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Android.Text.Style
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Android.Views.Animations
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Android.Views.InputMethods
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Android.Support.V4.Content
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Android.Support.V4.View
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Android.Support.V7.App
{
    internal static class NamespaceAnchor
    {
    }
}
