/*
 * WCF message contract that carries only a file name in the body.
 */
using System.ServiceModel;

namespace Talnelio.Common.SPS2007LicenseService
{
    [MessageContract]
    public class SaveLicenseAndLockRequest
    {
        [MessageBodyMember]
        public string fileName;
    }
}
