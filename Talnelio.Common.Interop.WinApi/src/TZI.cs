/*
 * Time-zone biases and standard and daylight transition dates, laid out in declaration order for
 * native calls.
 */
namespace Talnelio.Common.Interop.WinApi
{
	public struct TZI
	{
		public int Bias;
		public int StandardBias;
		public int DaylightBias;
		public Talnelio.Common.Interop.WinApi.SYSTEMTIME StandardDate;
		public Talnelio.Common.Interop.WinApi.SYSTEMTIME DaylightDate;
	}
}
