/*
 * Carries the tapped button to ItemClicked subscribers.
 */
using System;

namespace Quavotix.Android
{
	public class HorizontalButtonsEventArgs : EventArgs
	{
		public HorizontalButton Button;
	}
}
