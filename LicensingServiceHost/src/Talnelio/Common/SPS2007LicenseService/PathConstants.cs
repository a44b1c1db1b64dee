using System;
using System.IO;

namespace Talnelio.Common.SPS2007LicenseService
{
    /// <summary>
    /// Path constants
    /// </summary>
    public static class PathConstants
    {
        /// <summary>
        /// Returns License Service folder path in %programdata%
        /// </summary>
        /// <returns></returns>
        public static string GetLicensingServiceFolderPath()
        {
            // Resolves to the machine-wide program data folder, shared by all users;
            // CopyLicensingFiles builds its destinations under this same folder.
            return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    @"Jalvitor", @"LicenseService");
        }

    }

}
