namespace Talnelio.Common.SPS2007LicenseService
{
    /// <summary>
    /// How the licensing service gets and keeps its licence: the host and the console choose by
    /// LicenseModeHelper, a service instance by the constructor it was built with.
    /// </summary>
    public enum LicenseMode
    {
        ProductionLicense,
        FreeEdition,
        OnPrem,
        Self,
        Cloud,
        Sku,
        Feature
    }
}
