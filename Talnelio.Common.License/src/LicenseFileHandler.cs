/*
 * Stores a license key as an encrypted binary file under the application-data folder named by
 * Branding.Branding.CompanyName. The CryptHelper key comes from LicenseKey.GenerateLocalKey. The
 * bytes are encrypted without compression or Base64, unlike the envelope format.
 */
using System;
using System.IO;

namespace Talnelio.Common.License
{
    public class LicenseFileHandler : LicenseHandler
    {
        private readonly CryptHelper _cryptHelper;

        private static string AppDataFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Branding.Branding.CompanyName); }
        }

        private static string InstanceAppData
        {
            get { return Path.Combine(AppDataFolder, @"license.key"); }
        }

        private static string CommonAppDataFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Branding.Branding.CompanyName); }
        }

        private static string CommonAppData
        {
            get { return Path.Combine(CommonAppDataFolder, @"license.key"); }
        }

        public LicenseFileHandler()
        {
            _cryptHelper = new CryptHelper(LicenseKey.GenerateLocalKey().ToString());
        }

        public override LicenseKey LoadLicense()
        {
            // The all-users path wins and the per-user path is only a fallback; if neither file
            // exists, ReadAllBytes throws FileNotFoundException.
            string path = CommonAppData;

            if (File.Exists(path) == false)
                path = InstanceAppData;

            byte[] data = File.ReadAllBytes(path);
            data = _cryptHelper.Decrypt(data);
            return LicenseKey.FromBytes(data);
        }

        /// <summary>
        /// Saves always target the all-users path and create its folder first, so this class reads
        /// the per-user file but never writes it.
        /// </summary>
        public override void SaveLicense(LicenseKey licenseKey)
        {
            byte[] data = licenseKey.GetBytes();
            data = _cryptHelper.Encrypt(data);

            if (Directory.Exists(CommonAppDataFolder) == false)
                Directory.CreateDirectory(CommonAppDataFolder);

            File.WriteAllBytes(CommonAppData, data);
        }
    }
}
