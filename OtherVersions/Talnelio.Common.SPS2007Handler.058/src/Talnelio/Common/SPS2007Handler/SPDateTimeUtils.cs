using Microsoft.SharePoint;
using System;

namespace Talnelio.Common.SPS2007Handler
{
   /// <summary>
   /// Essential toolbox of utils methods needed for the migration/reconstruction process for views and some other elements
   /// </summary>
   public class SPDateTimeUtils
   {
      /// <summary>
      /// Converting a date from UTC to SharePoint local time
      /// </summary>
      /// <param name="dateTime">UTC date</param>
      /// <param name="timezone">SharePoint local time zone</param>
      /// <returns></returns>
      public  static DateTime ConvertToSPDateTime(DateTime dateTime, SPTimeZone timezone)
      {
         // The conversion is done by the given SharePoint time zone. The input is treated as UTC
         // whatever its Kind is.
         return timezone.UTCToLocalTime(dateTime);
      }
   }
}
