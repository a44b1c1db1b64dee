using System.ServiceModel;
using Talnelio.Common.SPS2007LicenseService.CloudModels;

namespace Talnelio.Common.SPS2007LicenseService
{
    /// <summary>
    /// The licensing service as the License Service Console calls it: shows and updates the licence.
    /// </summary>
    [ServiceContract]
    public interface ILicenseManager
    {
        [OperationContract]
        GetLicenseDetailsResponse GetLicense();

        [OperationContract]
        SetLSLicenseResponse SetLicenseOnPrem(SetLSLicenseRequest request);

        [OperationContract]
        SetLSLicenseResponse SetLicense(CloudLicenseResponseModel CloudLicense);

        [OperationContract]
        CloudLicenseResponseModel GetLicenseFromCloud(CloudLicenseRequest request);

        [OperationContract]
        SaveLicenseAndLockResponse SaveLicenseAndLock(SaveLicenseAndLockRequest request);

        [OperationContract]
        bool SaveProxySettings(ProxySettingsRequest request, ref string errorMessage);
    }
}
