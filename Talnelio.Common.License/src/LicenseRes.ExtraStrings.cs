namespace Talnelio.Common.License
{
    /// <summary>
    /// The LicenseRes strings the licensing service's classes read that the generated part lacks.
    /// </summary>
    internal partial class LicenseRes
    {
        /// <summary>
        ///   Looks up a localized string like "Unlimited", the text of an unlimited quota.
        /// </summary>
        internal static string Unlimited {
            get {
                return ResourceManager.GetString("Unlimited", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up the built-in demo license; this build has none.
        /// </summary>
        internal static string demoLicense {
            get {
                return ResourceManager.GetString("demoLicense", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string like "Evaluation mode)", closing the store's state in brackets.
        /// </summary>
        internal static string StoreEvalModeStr {
            get {
                return ResourceManager.GetString("StoreEvalModeStr", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string like "Disabled)", closing the store's state in brackets.
        /// </summary>
        internal static string StoreDisabledStr {
            get {
                return ResourceManager.GetString("StoreDisabledStr", resourceCulture);
            }
        }

        // The obfuscator's hidden accessors the licence update form reads. No file gives them a
        // number; as 018's parameterless hidden members, they are not decoded and answer an empty text.
        internal static string ii { get { return string.Empty; } }
        internal static string ik { get { return string.Empty; } }
        internal static string il { get { return string.Empty; } }
    }
}
