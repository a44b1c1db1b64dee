using System.ServiceModel;

namespace Talnelio.Common.SPS2007LicenseService
{
    /// <summary>
    /// The licensing service as the Deployer calls it (LicenseServiceClient).
    /// </summary>
    [ServiceContract]
    public interface ILicensingService
    {
        [OperationContract]
        GetLicenseDetailsResponse GetLicenseDetails(GetLicenseDetailsRequest request);

        [OperationContract]
        bool CanActionBePerformed(LicenseActionDetails actionDetails);

        [OperationContract]
        void PerformAction(LicenseActionDetails actionDetails);

        [OperationContract]
        bool CanPerformVerification();
    }
}
