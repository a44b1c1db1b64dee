/*
 * Keeps the process-wide licensing-service key. Initialize must run first: it loads the key from
 * file, falls back to a default key when loading throws, and sets aside an invalid key so that
 * GetKey refuses it. GetKey and SetKey share one lock, and SetKey also persists the key through
 * the file handler.
 */
using System;

namespace Talnelio.Common.License
{
    public static class LicenseServiceLicenseManager
    {
        private static string _sync = string.Empty;
        private static LicensingServiceLicenseKey _licenseKey;
        private static LicensingServiceLicenseKey _expiredLicenseKey;

        public static bool Initialize()
        {
            _expiredLicenseKey = null;
            _licenseKey = null;
            
            try
            {
                _licenseKey = new LicenseServiceLicenseFileHandler().LoadLicense();
            }
            catch
            {
                LicensingServiceLicenseKey licService = new LicenseServiceDefaultLicenseHandler().LoadLicense();
                licService.GenerationDate = DateTime.Now;
                licService.ExpirationDate = DateTime.Now.AddDays(14);
                SetKey(licService);
                return false;
            }

            if (_licenseKey != null && _licenseKey.IsValid())
                return true;

            // A null or invalid key is kept for GetExpiredKey and then cleared, so GetKey throws
            // until SetKey is called.
            _expiredLicenseKey = _licenseKey;
            _licenseKey = null;
            return false;
        }

        public static LicensingServiceLicenseKey GetKey()
        {
            lock (_sync)
            {
                if (_licenseKey == null)
                    throw new InvalidOperationException("License key has not been initialized.");

                return _licenseKey;
            }
        }

        public static LicensingServiceLicenseKey GetExpiredKey()
        {
            return _expiredLicenseKey;
        }

        public static void SetKey(LicensingServiceLicenseKey key)
        {
            lock (_sync)
            {
                _licenseKey = key;
                var handler = new LicenseServiceLicenseFileHandler();
                handler.SaveLicense(_licenseKey);
            }
        }

        public static void SaveKey()
        {
            SaveKey(string.Empty);
        }

        public static void SaveKey(string fileName)
        {
            var lic = new LicenseServiceLicenseFileHandler();
            lic.SaveLicense(_licenseKey, fileName);
        }
    }
}
