/*
 * Abstract contract for license storage: load a key, and save one.
 */
namespace Talnelio.Common.License
{
    public abstract class LicenseServiceLicenseHandler
    {
        public abstract LicensingServiceLicenseKey LoadLicense();
        public abstract void SaveLicense(LicensingServiceLicenseKey license);
    }
}
