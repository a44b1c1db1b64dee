/*
 * WCF response contract that returns only a WarningOrErrorStruct in the body.
 */
using System.ServiceModel;

namespace Talnelio.Common.SPS2007LicenseService
{
    [MessageContract]
    public class SaveLicenseAndLockResponse
    {
        [MessageBodyMember]
        public WarningOrErrorStruct errorsAndWarnings;
    }
}
