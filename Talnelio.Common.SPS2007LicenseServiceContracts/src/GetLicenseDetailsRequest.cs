/*
 * WCF message contract whose only content is an initCache flag sent as a required header.
 */
using System.ServiceModel;
using Talnelio.Common.License;

namespace Talnelio.Common.SPS2007LicenseService
{   
    [MessageContract]
    public class GetLicenseDetailsRequest
    {
        [MessageHeader(MustUnderstand = true)]
        public bool initCache;
    }
}
