/*
 * Fixed English messages for license failures: no license for a store, quota exceeded, license
 * locked, license expired, and a failed validity check. They are compile-time constants, so the
 * text is copied into any assembly that references them.
 */
namespace Talnelio.Common.License
{
    public class LicenseConstants
    {
        public const string LicenseHasNoStore = "Licensing service has no license for this store.";
        public const string OperationCanNotBeComplete = "This action cannot be performed due to exceeding the license quota.";
        public const string LicenseIsLocked = "Licensing service license is locked.";
        public const string LicenseHasExpired = "Licensing service license has expired.";
        public const string LicenseValidationFailed = "License validity check failed - please check logs for more details..";
    }
}
