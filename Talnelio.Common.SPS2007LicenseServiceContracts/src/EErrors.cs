namespace Talnelio.Common.SPS2007LicenseService
{
    /// <summary>
    /// Error a licensing service response reports in WarningOrErrorStruct.Error.
    /// </summary>
    public enum EErrors
    {
        NoError,
        IncorrectLicense,
        LicenseNotFound,
        LicenseNotAvailable,
        StoreNotLicensed
    }
}
