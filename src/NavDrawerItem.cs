namespace com.lorvetec.app
{
    /// <summary>
    /// One drawer entry; an icon of 0 shows no icon.
    /// </summary>
    public class NavDrawerItem
    {
        public string Title { get; set; }
        public int Icon { get; set; }

        public NavDrawerItem(string title, int icon)
        {
            Title = title;
            Icon = icon;
        }
    }
}
