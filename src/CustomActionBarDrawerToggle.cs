/*
 * Wraps the support drawer toggle so that opening and closing the drawer become C# events. Each
 * override runs the base behaviour first, then raises its event if anyone has subscribed.
 */
using Android.App;
using Android.Views;
using Android.Support.V4.Widget;

namespace com.lorvetec.app
{
    /// <summary>
    /// A drawer toggle that raises DrawerOpened and DrawerClosed as events.
    /// </summary>
    public class CustomActionBarDrawerToggle : Android.Support.V4.App.ActionBarDrawerToggle
    {
        /// <summary>
        /// Raised after the base toggle has handled the open. Handlers get an empty
        /// ActionBarDrawerEventArgs.
        /// </summary>
        public event ActionBarDrawerChangedEventHandler DrawerOpened;
        public event ActionBarDrawerChangedEventHandler DrawerClosed;

        public CustomActionBarDrawerToggle(Activity activity, DrawerLayout drawerLayout, int drawerImageRes, int openDrawerContentDescRes, int closeDrawerContentDescRes)
            : base(activity, drawerLayout, drawerImageRes, openDrawerContentDescRes, closeDrawerContentDescRes)
        {
        }

        public override void OnDrawerOpened(View drawerView)
        {
            base.OnDrawerOpened(drawerView);
            // With no subscribers the event is null, so it is raised only when someone has
            // subscribed.
            if (DrawerOpened != null)
            {
                DrawerOpened(this, new ActionBarDrawerEventArgs());
            }
        }

        public override void OnDrawerClosed(View drawerView)
        {
            base.OnDrawerClosed(drawerView);
            if (DrawerClosed != null)
            {
                DrawerClosed(this, new ActionBarDrawerEventArgs());
            }
        }
    }
}
