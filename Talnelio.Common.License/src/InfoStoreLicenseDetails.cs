/*
 * Holds a store's license flags and limits, and formats SizeQuota, a byte count, as a readable
 * size.
 */
using System.Globalization;

namespace Talnelio.Common.License
{
    public class InfoStoreLicenseDetails
    {
        public bool IsEnabled { get; set; }
        public bool IsEvaluation { get; set; }
        public long NumberOfItems { get; set; }
        public long SizeQuota { get; set; }

        /// <summary>
        /// Integer division truncates: 3221225472 gives "3 GB", 5000000 gives "4 MB" and 3000 gives
        /// "2 KB", while exactly 2147483648 falls through to "2048 MB".
        /// </summary>
        public string GetLicenseQuotaSize()
        {
            const long twoGig = 2147483648L;

            if (SizeQuota > twoGig)
                return string.Format(CultureInfo.CurrentUICulture, "{0} GB", SizeQuota/1073741824L);

            if (SizeQuota > twoGig/1024)
                return string.Format(CultureInfo.CurrentUICulture, "{0} MB", SizeQuota/1048576L);

            if (SizeQuota > 2048)
                return string.Format(CultureInfo.CurrentUICulture, "{0} KB", SizeQuota/1024);

            return string.Format(CultureInfo.CurrentUICulture, "{0} bytes", SizeQuota);
        }
    }
}
