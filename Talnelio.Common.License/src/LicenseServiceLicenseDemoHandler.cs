/*
 * Supplies a read-only demo license. The key text comes from LicenseRes.demoLicense and is decoded
 * through the XML envelope path with demoKey as the crypt key. Saving always throws.
 */
using System;

namespace Talnelio.Common.License
{
    public class LicenseServiceLicenseDemoHandler : LicenseServiceLicenseXmlEnvelopeHandler
    {
        internal static string demoKey = "Eclipse";

        /// <summary>
        /// No file name is needed because both LoadLicense and SaveLicense are overridden and never
        /// touch a file.
        /// </summary>
        public LicenseServiceLicenseDemoHandler() : base(demoKey, null)
        {
        }

        public override LicensingServiceLicenseKey LoadLicense()
        {
            return LoadKeyFromString(LicenseRes.demoLicense);
        }

        public override void SaveLicense(LicensingServiceLicenseKey license)
        {
            throw new Exception("LicenseServiceLicenseDemoHandler.SaveLicense");
        }
    }
}
