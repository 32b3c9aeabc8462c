/*
 * Makes a GridView report the full height of all its rows instead of a scrolling viewport, so a
 * grid inside a list row shows every item; the measured height is also written back into its
 * layout params.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Util;

namespace Quavotix.Android
{
	public class FullHeightGridView : GridView {
		public FullHeightGridView(Context context):base(context) {}
		public FullHeightGridView(Context context, IAttributeSet attrs) : base(context, attrs) {}
		public FullHeightGridView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) {}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) {
			// An AtMost spec with a very large bound lets the grid measure every row instead of
			// limiting itself to the parent's height.
			int expandSpec = MeasureSpec.MakeMeasureSpec(int.MaxValue >> 7, MeasureSpecMode.AtMost);                
			base.OnMeasure(widthMeasureSpec, expandSpec);

			ViewGroup.LayoutParams layoutParameters = this.LayoutParameters;
			// Storing the measured height in the layout params makes the parent lay the grid out
			// at that full height.
			layoutParameters.Height = this.MeasuredHeight;
		}
	}
}
