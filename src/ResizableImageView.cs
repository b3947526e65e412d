/*
 * An ImageView that sizes itself to its drawable's aspect ratio, keeping the smaller of the two
 * offered sizes and deriving the other.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Util;
using Android.Widget;

namespace com.lorvetec.app
{
	public class ResizableImageView: ImageView
	{
		public ResizableImageView (Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		protected override void OnMeasure (int widthMeasureSpec, int heightMeasureSpec)
		{
			var d = Drawable;

			if (d != null) {
				int width = MeasureSpec.GetSize (widthMeasureSpec);
				int height = MeasureSpec.GetSize (heightMeasureSpec);
				// Example: 1000 by 400 offered with an 800 by 600 drawable gives ceil(400*800/600)
				// = 534 wide; 300 by 1000 with a 600 by 400 drawable gives 200 high.
				if(width >= height){
					width = (int)(Math.Ceiling((float) height * d.IntrinsicWidth / d.IntrinsicHeight));
				}else{
					height = (int)(Math.Ceiling((float) width * d.IntrinsicHeight / d.IntrinsicWidth));
				}
				SetMeasuredDimension (width, height);
			} else {
				base.OnMeasure (widthMeasureSpec, heightMeasureSpec);
			}
		}

	}
}
