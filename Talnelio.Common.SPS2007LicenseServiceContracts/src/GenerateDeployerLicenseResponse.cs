/*
 * WCF response contract that returns the encoded license text and a WarningOrErrorStruct, both as
 * body members.
 */
using System.ServiceModel;

namespace Talnelio.Common.SPS2007LicenseService
{
    [MessageContract]
    public class GenerateDeployerLicenseResponse
    {
        [MessageBodyMember]
        public WarningOrErrorStruct errorsAndWarnings;

        [MessageBodyMember]
        public string licenseEncoded;

        public GenerateDeployerLicenseResponse()
        {
        }
    }
}
