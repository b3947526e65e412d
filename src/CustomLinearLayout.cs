/*
 * A LinearLayout whose measure and layout passes give every child the same constraints and bounds
 * as the layout itself. OnMeasure lets the base class set the final size, then measures each child
 * again with the parent's specs. OnLayout runs the normal linear layout, then places every child
 * over the layout's own bounds (0, 0, r - l, b - t), so this later placement replaces the base one
 * and the children overlap.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;

namespace com.lorvetec.app
{
    public class CustomLinearLayout : LinearLayout
    {
        public CustomLinearLayout(Context context) : base(context)
        {

        }

        public CustomLinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {

        }

        public CustomLinearLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {

        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            SetMeasuredDimension(100, 50);
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            for (var i = 0; i < ChildCount; i++)
            {
                GetChildAt(i).Measure(widthMeasureSpec, heightMeasureSpec);
            }
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            for (int i = 0; i < ChildCount; i++)
            {
                GetChildAt(i).Layout(0, 0, r - l, b - t);
            }
        }
    }
}
