using System.Runtime.InteropServices;

namespace Talnelio.Common.Interop.WinApi
{
	/// <summary>
	/// Native SYSTEMTIME; field order sets the layout.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct SYSTEMTIME
	{
		public short Year;
		public short Month;
		public short DayOfWeek;
		public short Day;
		public short Hour;
		public short Minute;
		public short Second;
		public short Milliseconds;
	}
}
