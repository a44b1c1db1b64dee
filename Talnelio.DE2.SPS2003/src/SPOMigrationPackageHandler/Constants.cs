/*
 * Holds the fixed values used when building migration packages: a property bag key, the package
 * root folder name, a size limit, two limits read from the application config with fallbacks, and
 * the six built-in role ids with matching Role entries.
 */
using System;
using System.Configuration;
using Talnelio.SPOMigrationPackage.Models;

namespace Talnelio.DE2.SPS2003.SPOMigrationPackageHandler
{
    class Constants
    {
        #region Application configuration key
        /// <summary>
        /// Backing fields for the two config-driven limits; zero means unset, and the getters then
        /// fall back to AppSettings.
        /// </summary>
        private static Int32 _itemsPackageLimit;
        private static Int32 _maxMigrationAPIThreads;
        #endregion
        #region Talnelio Constant

        internal const string TalnelioPropertyBagPropertyKey = "{DFC8691F-2432-4741-B780-3CAE3235A612}";
        internal const string RootPackageFolderName = "SPOPackages";
        /// <summary>
        /// Evaluates to 2 * 1,048,576 = 2,097,152.
        /// </summary>
        internal const double MaxPackageSize = 2 * (1024 * 1024);

        #endregion

        #region ApplicationConfigConstants

        /// <summary>
        /// Number of items to be we want to add to each package
        /// </summary>
        internal static Int32 ItemsPerPackageLimit
        {
            get
            {
                // While the field is zero, each read looks the key up in AppSettings.
                if (Constants._itemsPackageLimit == 0)
                {
                    var itemsPackageLimitKeyVlaue = ConfigurationManager.AppSettings["ItemsPerPackageLimit"];
                    // A missing key gives 1000 and "250" gives 250. A present but non-numeric or
                    // empty value such as "" makes Convert.ToInt32 throw FormatException.
                    return itemsPackageLimitKeyVlaue == null ? 1000 : Convert.ToInt32(itemsPackageLimitKeyVlaue);
                }
                return _itemsPackageLimit;
            }
        }

        /// <summary>
        /// Number of threads to be created during Upload/Commit migration.
        /// </summary>
        internal static Int32 MaxMigrationAPIThreads
        {
            get
            {
                if (Constants._maxMigrationAPIThreads == 0)
                {
                    var threadCount = ConfigurationManager.AppSettings["MaxMigrationAPIThreads"];
                    // A missing key gives 4 and "8" gives 8. A non-numeric value throws
                    // FormatException, as above.
                    return threadCount == null ? 4 : Convert.ToInt32(threadCount);
                }

                return _maxMigrationAPIThreads;
            }
        }

        #endregion

        #region System Roles And Permissions
        internal static readonly int[] SystemRoleIds = {
                    1073741825, //Full Control section in the UI
                    1073741826, //Design section in the UI
                    1073741827, //Contribute section in the UI
                    1073741828, //Read section in the UI
                    1073741829, //Limited section in the UI
                    1073741830 // Edit section in the UI
                };
        /// <summary>
        /// Each entry's first argument repeats the id at the same position in SystemRoleIds, and
        /// the last argument runs 1 to 6 in array order, so both arrays must be edited together.
        /// </summary>
        internal static readonly Role[] SystemRoles = new Role[]
                {
                    new Role(1073741825, "$Resources:fpext,0x001C0040u", "$Resources:fpext,0x001C0046u", 206292717568U, true, (int)160, 1), 
                    new Role(1073741826, "$Resources:fpext,0x001C003Fu", "$Resources:fpext,0x001C0045u", 756052856929U, false, (int)128, 2), 
                    new Role(1073741827, "$Resources:fpext,0x001C003Du", "$Resources:fpext,0x001C0043u", 1856436900591U, false, (int)64, 3), 
                    new Role(1073741828, "$Resources:fpext,0x001C003Cu", "$Resources:fpext,0x001C0042u", 1856438737919U, false, (int)32, 4), 
                    new Role(1073741829, "$Resources:fpext,0x001C003Bu", "$Resources:fpext,0x001C0041u", 0x7fffffffffffffff, false, (int)1, 5), 
                    new Role(1073741830, "$Resources:fpext,0x001C003Eu", "$Resources:fpext,0x001C0044u", 1856436902639, false, (int)48, 6)
                };


        #endregion
    }
}
