/*
 * Window system-menu command codes, as passed in the wParam of WM_SYSCOMMAND.
 */
namespace Talnelio.Common.Interop.WinApi
{
	public enum SystemCommand
	{
		SC_CLOSE = 0xF060,
		SC_CONTEXTHELP = 0xF180,
		SC_DEFAULT = 0xF160,
		SC_HOTKEY = 0xF150,
		SC_HSCROLL = 0xF080,
		/// <summary>
		/// This is a flag in the low bits, not a command, and lies outside the 0xF000 range that
		/// the others use.
		/// </summary>
		SCF_ISSECURE = 0x0001,
		SC_KEYMENU = 0xF100,
		SC_MAXIMIZE = 0xF030,
		SC_MINIMIZE = 0xF020,
		SC_MONITORPOWER = 0xF170,
		SC_MOUSEMENU = 0xF090,
		SC_MOVE = 0xF010,
		SC_NEXTWINDOW = 0xF040,
		SC_PREVWINDOW = 0xF050,
		SC_RESTORE = 0xF120,
		SC_SCREENSAVE = 0xF140,
		SC_SIZE = 0xF000,
		SC_TASKLIST = 0xF130,
		SC_VSCROLL = 0xF070
	}
}
