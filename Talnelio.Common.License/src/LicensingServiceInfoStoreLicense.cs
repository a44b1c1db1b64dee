/*
 * Pairs a store's details with its quota figures and derives display values from the quotas: size
 * strings through InfoStoreLicenseQuotaDetails.GetSizeString, and a remaining percentage.
 */
namespace Talnelio.Common.License
{
    public class LicensingServiceInfoStoreLicense
    {
        public InfoStoreDetails InfoStoreDetails;
        public InfoStoreLicenseQuotaDetails LicenseDetails;

        /// <summary>
        /// Leaves both fields null; the quota properties below dereference LicenseDetails and throw
        /// until it is set.
        /// </summary>
        public LicensingServiceInfoStoreLicense()
        {
            InfoStoreDetails = null;
            LicenseDetails = null;
        }
        public LicensingServiceInfoStoreLicense(InfoStoreDetails infoStoreDetails, InfoStoreLicenseQuotaDetails licenseDetails)
        {
            InfoStoreDetails = infoStoreDetails;
            LicenseDetails = licenseDetails;
        }

        public string TotalSizeQuotaString
        {
            get
            {
                return InfoStoreLicenseQuotaDetails.GetSizeString(LicenseDetails.TotalSizeQuota);
            }
        }

        public string RemainigSizeQuotaString
        {
            get
            {
                return InfoStoreLicenseQuotaDetails.GetSizeString(LicenseDetails.RemainingSizeQuota);
            }
        }

        public string PercentageOfOriginalRemaining
        {
            get
            {
                // The int cast drops any fraction, so 33.9 shows as 33%.
                return string.Format("{0}%", (int)PercentageRemaining);
            }
        }

        public double PercentageRemaining
        {
            get
            {
                // A zero total returns 0 instead of dividing by zero, and equal totals return 100
                // directly. Otherwise the result is remaining times 100 divided by total, for
                // example 250 of 1000 gives 25.
                if (LicenseDetails.TotalSizeQuota == 0)
                    return 0;

                if (LicenseDetails.TotalSizeQuota == LicenseDetails.RemainingSizeQuota)
                    return 100;

                return (LicenseDetails.RemainingSizeQuota*100)/LicenseDetails.TotalSizeQuota;
            }
        }
    }
}
