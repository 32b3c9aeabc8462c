/*
 * Plain data holder for one button's label, type and enabled flag.
 */
using System.Timers;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Quavotix.Android
{
	public class HorizontalButton
	{
		public string Text;
		public HorizontalButtonsButtonType ButtonType;
        /// <summary>
        /// New buttons start enabled.
        /// </summary>
        public bool Enabled = true;
	}
}
