/*
 * Base contract for reading and writing a LicenseKey from some storage.
 */
namespace Talnelio.Common.License
{
    public abstract class LicenseHandler
    {
        public abstract LicenseKey LoadLicense();
        public abstract void SaveLicense(LicenseKey license);
    }
}
