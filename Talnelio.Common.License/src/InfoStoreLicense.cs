/*
 * Pairs a store's details with its license state and renders them as one display string. ToString
 * reads InfoStoreDetails.FullName and the LicenseDetails flags, so both properties must be set
 * first; the public constructor sets both, while the protected one leaves them null for subclasses
 * to fill.
 */
using System.Text;

namespace Talnelio.Common.License
{
    public class InfoStoreLicense
    {
        private InfoStoreDetails InfoStoreDetailscs;
        private InfoStoreLicenseDetails LicenseDetailscs;

        public InfoStoreDetails InfoStoreDetails { get { return InfoStoreDetailscs; } set { InfoStoreDetailscs = value; } }

        public InfoStoreLicenseDetails LicenseDetails
        {
            get { return LicenseDetailscs; }
            set { LicenseDetailscs = value; }
        }

        protected InfoStoreLicense()
        {
        }

        public InfoStoreLicense(InfoStoreDetails infoStoreDetails, InfoStoreLicenseDetails licenseDetails)
        {
            InfoStoreDetails = infoStoreDetails;
            LicenseDetails = licenseDetails;
        }

        /// <summary>
        /// An enabled, non-evaluation license shows only the name; an evaluation license or a
        /// disabled one adds the matching resource text after it.
        /// </summary>
        public override string ToString()
        {
            var str = new StringBuilder();
            str.Append(InfoStoreDetails.FullName);

            if (LicenseDetails.IsEnabled)
            {
                if (LicenseDetails.IsEvaluation)
                    str.Append(" (" + LicenseRes.StoreEvalModeStr);
            }
            else
                str.Append(" (" + LicenseRes.StoreDisabledStr);

            return str.ToString();
        }
    }
}
