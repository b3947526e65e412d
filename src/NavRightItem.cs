using System.Collections.Generic;

namespace com.lorvetec.app
{
    /// <summary>
    /// One right-drawer entry read from raw/menu.xml. Type 0 picks a category (Link), type 1 opens
    /// Link in a web page and type 2 opens SubItems; an icon of 0 shows no icon.
    /// </summary>
    public class NavRightItem : NavDrawerItem
    {
        public int Type { get; set; }
        public string Link { get; set; }
        public bool IsSubscribe { get; set; }
        public List<NavRightItem> SubItems { get; set; }

        public NavRightItem() : base(null, 0)
        {
        }
    }
}
