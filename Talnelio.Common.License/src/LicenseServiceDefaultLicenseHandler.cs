using System;

namespace Talnelio.Common.License
{
    /// <summary>
    /// The default licence the licensing service's licence manager falls back on when its licence
    /// file can't be read. This build holds no default licence: loading it refuses, and nothing is
    /// saved.
    /// </summary>
    public class LicenseServiceDefaultLicenseHandler : LicenseServiceLicenseHandler
    {
        public override LicensingServiceLicenseKey LoadLicense()
        {
            throw new InvalidOperationException("No default license is held.");
        }

        public override void SaveLicense(LicensingServiceLicenseKey license)
        {
            throw new InvalidOperationException("LicenseServiceDefaultLicenseHandler.SaveLicense");
        }
    }
}
