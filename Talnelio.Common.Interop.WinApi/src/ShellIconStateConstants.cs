/*
 * Bit flags for how a shell icon is shown; Normal sets no bits.
 */
using System;

namespace Talnelio.Common.Interop.WinApi
{
	[Flags]
	public enum ShellIconStateConstants
	{
		ShellIconStateNormal = 0x0,
		ShellIconStateLinkOverlay = 0x8000,
		ShellIconStateSelected = 0x10000,
		ShellIconStateOpen = 0x02,
		ShellIconAddOverlays = 0x20
	}
}
