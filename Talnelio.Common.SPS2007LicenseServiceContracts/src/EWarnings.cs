namespace Talnelio.Common.SPS2007LicenseService
{
    /// <summary>
    /// Warning a licensing service response reports in WarningOrErrorStruct.Warning.
    /// </summary>
    public enum EWarnings
    {
        NoWarning,
        LessLicenses,
        LicenseLocked
    }
}
