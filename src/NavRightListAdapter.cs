using System.Collections.Generic;
using Android.Content;

namespace com.lorvetec.app
{
    /// <summary>
    /// The right drawer's rows, shown as the left drawer's are.
    /// </summary>
    public class NavRightListAdapter : NavDrawerListAdapter
    {
        public NavRightListAdapter(Context context, List<NavRightItem> navRightItems) : base(context, navRightItems)
        {
        }
    }
}
