/*
 * Static shortcuts to the current license key's flags and counters. Every member calls
 * LicenseManager.GetKey afresh, so each result follows whichever key that manager holds at the
 * time of the call.
 */
namespace Talnelio.Common.License
{
    public static class LicenseHelper
    {
        private static LicenseKey Key
        {
            get { return LicenseManager.GetKey(); }
        }

        public static bool LicensingDecreaseOperation()
        {
            return Key.DecreaseOperation();
        }

        public static int LicenseNumberOfOperations
        {
            get { return Key.NumberOfOperations; }
        }

        /// <summary>
        /// True once the remaining operation count reaches zero or goes negative, so 0 and -1 both
        /// count as expired.
        /// </summary>
        public static bool LicenseExpired
        {
            get { return LicenseNumberOfOperations <= 0; }
        }

        public static bool IsEvalVersion
        {
            get { return Key.IsEvaluationVersion; }
        }

        public static bool IsRuleEngineEnabled
        {
            get { return Key.IsRuleEngineEnabled; }
        }

        public static bool IsRemoteEvalVersion
        {
            get { return Key.IsRemoteEval; }
        }

        public static bool IsExtractorsEvalVersion
        {
            get { return Key.IsExtractorsEval; }
        }

        /// <summary>
        /// Passes the store class name and store type through to the key's per-store item limit.
        /// </summary>
        public static long GetLicenseNumberOfItems(string infoStoreClassName, EStoreType storeType)
        {
            return Key.GetLicenseNumberOfItems(infoStoreClassName, storeType);
        }
    }
}
