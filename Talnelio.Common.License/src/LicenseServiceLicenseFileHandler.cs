/*
 * Stores a binary license on disk, encrypted with a key taken from
 * LicensingServiceLicenseKey.GenerateLocalKey when the handler is built. LoadLicense looks first
 * for Server.lic in a company-named folder under common application data, then for .lic in the
 * same kind of folder under the user's local application data, and returns null if neither exists.
 * SaveLicense writes only to the common location unless it is given another path, so the local
 * file is read but never written here. Both directions share the one CryptHelper created in the
 * constructor.
 */
using System;
using System.Text;
using System.IO;
using Talnelio.Common.Branding;
using Talnelio.Common.Collection;

namespace Talnelio.Common.License
{
    public class LicenseServiceLicenseFileHandler : LicenseServiceLicenseHandler
    {
        private readonly CryptHelper m_CryptHelper;
        private static string LocalAppLicDir 
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    Branding.Branding.CompanyName);
            }
        }

        private static string LocalAppLicFile 
        {
            get
            {
                return Path.Combine(LocalAppLicDir, ".lic"); 
            }
        }

        private static string CommonAppLicDir 
        {
            get 
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    Branding.Branding.CompanyName);
            }
        }

        private static string CommonAppLicFile 
        {
            get 
            {
                return Path.Combine(CommonAppLicDir, "Server.lic"); 
            }
        }

        public LicenseServiceLicenseFileHandler()
        {
            m_CryptHelper = new CryptHelper(LicensingServiceLicenseKey.GenerateLocalKey().ToString());
        }

        #region LicenseServiceLicenseHandler Members

        public override LicensingServiceLicenseKey LoadLicense()
        {
            string file = CommonAppLicFile;
            //File releted to a specific user (Desktop)
            if (!File.Exists(file))
            {
                file = LocalAppLicFile;
            }
            if (!File.Exists(file))
            {
                return null;
            }

            // Read and decrypt failures propagate to the caller; only an empty decrypted buffer is
            // turned into null.
            byte[] buf = File.ReadAllBytes(file);
            buf = m_CryptHelper.Decrypt(buf);
            // A null key passed to SaveLicense is written as an encrypted empty buffer; when
            // decryption yields zero bytes, this check reports that as no license.
            if (buf.Length == 0)
            {
                return null;
            }

            //deserialize
            return LicensingServiceLicenseKey.FromBytes(buf);
        }

        public override void SaveLicense(LicensingServiceLicenseKey licenseKey)
        {
            SaveLicense(licenseKey, string.Empty);
        }

        public void SaveLicense(LicensingServiceLicenseKey licenseKey, string fileName)
        {
            // A null key still produces a file, holding the encrypted form of zero bytes.
            byte[] buf = EmptyArray<byte>.Instance;

            if (licenseKey != null)
            {
                buf = licenseKey.GetBytes();
            }

            buf = m_CryptHelper.Encrypt(buf);

            // Only the common folder is created, even when fileName points elsewhere, so a custom
            // path needs an existing directory or File.WriteAllBytes throws.
            if (!Directory.Exists(CommonAppLicDir))
                Directory.CreateDirectory(CommonAppLicDir);

            // A null or empty name falls back to Server.lic in the common folder, which is the
            // first place LoadLicense checks.
            if ( string.IsNullOrEmpty(fileName))
            {
                fileName = CommonAppLicFile;
            }

            File.WriteAllBytes(fileName, buf);           
        }
        #endregion
    }
}
