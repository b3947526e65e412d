using System;
using Android.Views;

namespace com.lorvetec.app
{
    public class ActionBarDrawerEventArgs : EventArgs
    {
        public View DrawerView { get; set; }
    }
}
