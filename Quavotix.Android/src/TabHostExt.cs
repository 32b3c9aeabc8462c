/*
 * TabHost whose touch-mode change handler does nothing, so the base TabHost handling of touch-mode
 * changes never runs.
 */
using Android.Widget;
using Android.Content;
using Android.Util;
using Android.Runtime;

namespace Quavotix.Android
{
	public class TabHostExt : TabHost
	{
		public TabHostExt (Context context, IAttributeSet attrs)
			: base (context, attrs)
		{
		}

		public TabHostExt (Context context)
			: base (context)
		{

		}

		public override void OnTouchModeChanged (bool isInTouchMode)
		{

		}

	}
}
