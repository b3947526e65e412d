using Android.Widget;

namespace com.lorvetec.app
{
    /// <summary>
    /// The views of one list row, kept in the row's Tag so a recycled row is bound without looking
    /// its views up again.
    /// </summary>
    public class ViewHolder : Java.Lang.Object
    {
        public TextView title;
        public TextView description;
        public TextView time;
        public ImageView avatar;
        public ImageView image;
        public LinearLayout container;
        public string id;
    }
}
