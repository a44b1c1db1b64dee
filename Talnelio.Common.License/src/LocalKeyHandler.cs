namespace Talnelio.Common.License
{
    /// <summary>
    /// The desktop licence's built-in local key, read as the licensing service's demo licence is
    /// (LicenseServiceLicenseDemoHandler): an envelope under the built-in password. This build holds
    /// no built-in licence (LicenseRes.demoLicense is empty), so loading it refuses.
    /// </summary>
    public class LocalKeyHandler : LicenseEnvelopeHandler
    {
        public static readonly string DEFAULT_PASSWORD = LicenseServiceLicenseDemoHandler.demoKey;

        public LocalKeyHandler() : base(DEFAULT_PASSWORD, null)
        {
        }

        public override LicenseKey LoadLicense()
        {
            return LoadKeyFromString(LicenseRes.demoLicense ?? string.Empty);
        }

        public override void SaveLicense(LicenseKey license)
        {
            // The built-in licence is read-only, as the demo licence is.
            throw new System.Exception("LocalKeyHandler.SaveLicense");
        }
    }
}
