/*
 * Run modes are bit flags, so one value can combine Init, Background and Foreground.
 */
using System;

namespace IxveZa
{
	[Flags]
	public enum AppRunMode
	{
		Init = 0x1,
		Background = 0x2,
		Foreground = 0x4
	}
}
