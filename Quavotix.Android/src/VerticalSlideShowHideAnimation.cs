/*
 * Slides a view vertically by its height while showing or hiding it. The constructor records the
 * current height, sets the layout height to WrapContent for show or 0 for hide, and makes the view
 * visible. ApplyTransformation offsets the view by a fraction of that height, and at the end of a
 * hide sets it Gone.
 */
using Android.Views;
using Android.Views.Animations;
using Android.Graphics;

namespace Quavotix.Android
{
	class VerticalSlideShowHideAnimation : Animation
	{
		private View mView;
		private ViewGroup.LayoutParams mLayoutParams;
		private bool mShow;

		public int mOriginalHeight;

		public VerticalSlideShowHideAnimation(View view, int duration, bool show) {
			Duration=duration;
			mView=view;
			// Read before the layout params change, so the slide distance is the height the view
			// had when the animation was created.
			mOriginalHeight=mView.Height;
			mLayoutParams = view.LayoutParameters;

			if (show) {
				mShow = true;
				mLayoutParams.Height=ViewGroup.LayoutParams.WrapContent;
			}
			else {
				mLayoutParams.Height=0;
			}
			view.Visibility = ViewStates.Visible;
		}

		protected override void ApplyTransformation(float interpolatedTime, Transformation t)
		{
			base.ApplyTransformation (interpolatedTime, t);
			Matrix matrix = t.Matrix;

			float realTime = interpolatedTime;

			if (mShow) {
				// Show runs the offset from full height down to zero: at interpolatedTime 0.25 the
				// view sits at 0.75 of mOriginalHeight below its place.
				realTime = 1 - interpolatedTime;
			}

			if (interpolatedTime < 1.0f) {
				matrix.SetTranslate(0, mOriginalHeight * realTime);
			} else {
				if(!mShow) {
					mView.Visibility=ViewStates.Gone;
				}
			}
		}
	}
}
