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
    }
}
