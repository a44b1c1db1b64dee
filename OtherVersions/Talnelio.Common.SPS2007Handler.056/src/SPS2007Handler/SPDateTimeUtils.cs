using System;
using System.Linq;
using Microsoft.SharePoint;

namespace Talnelio.Common.SPS2007Handler
{
	/// <summary>
	/// Contains some functions that help you working with DateTime objects and SharePoint objects.
	/// </summary>
	public class SPDateTimeUtils
	{
		/// <summary>
		/// Converts a UTC DateTime to a SharePoint site timezone DateTime
		/// </summary>
		/// <param name="dateTime">The dateTime to convert</param>
		/// <param name="timezone">The SharePoint timezone to convert the DateTime from</param>
		/// <returns>Site/Web/SPList specific DateTime</returns>
		public static DateTime ConvertToSPDateTime(DateTime dateTime, SPTimeZone timezone)
		{
			// The input is taken as UTC; the result is local time in the given SharePoint time
			// zone, which must not be null.
			return timezone.UTCToLocalTime(dateTime);
		}
	}
}
