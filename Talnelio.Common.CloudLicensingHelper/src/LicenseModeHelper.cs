/*
 * Builds paths for a saved credentials file and two license files inside a company-named folder
 * under common application data, and picks a license mode based on whether a cloud license value
 * exists. Each path is computed on first read and cached in a public static field. The folder is
 * created on that first read if it does not exist.
 */
using System;
using System.IO;
using Talnelio.Common.Branding;
using Talnelio.Common.SPS2007LicenseService;


namespace Talnelio.Common.CloudLicensingHelper
{
    public class FileLocationInfo
    {
        public static string _defaultServiceCredentialSaveLocation;
        public static string _defaultLicenseLocation;
        public static string _defaultOldLicenseLocation;


        /// <summary>
        /// Creating the directory here lets callers write to the returned path without checking for
        /// the folder first.
        /// </summary>
        private static string GetDirectoryAndLocation(string fileName)
        {
            var deployerLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Branding.Branding.CompanyName);
            if (!Directory.Exists(deployerLocation))
            {
                Directory.CreateDirectory(deployerLocation);
            }

            return Path.Combine(deployerLocation, fileName);
        }

        public static string DefaultServiceCredentialSaveLocation
        {
            get
            {
                // A null or empty cache triggers recomputation, so setting the public field to
                // empty forces the path to be rebuilt, while any other assigned value is returned
                // unchanged.
                if (string.IsNullOrEmpty(_defaultServiceCredentialSaveLocation))
                    _defaultServiceCredentialSaveLocation = GetDirectoryAndLocation("z.Credentials.txt");
                return _defaultServiceCredentialSaveLocation;
            }
        }

        public static string DefaultLicenseLocation
        {
            get
            {
                if (string.IsNullOrEmpty(_defaultLicenseLocation))
                    _defaultLicenseLocation = GetDirectoryAndLocation("SPLicense.lic");
                return _defaultLicenseLocation;
            }
        }

        public static string DefaultOldLicenseLocation
        {
            get
            {
                if (string.IsNullOrEmpty(_defaultOldLicenseLocation))
                    _defaultOldLicenseLocation = GetDirectoryAndLocation("SP2016License.lic");
                return _defaultOldLicenseLocation;
            }
        }
    }

    public class LicenseModeHelper
    {
        public static LicenseMode GetCurrentLicensMode()
        {
            // Any non-null result selects Sku; only null falls back to Feature.
            if (CloulLicenseAPIHelper.GetLicenseValue() != null)
            {
                return LicenseMode.Sku;
            }
            else
                return LicenseMode.Feature;
        }
    }
}
