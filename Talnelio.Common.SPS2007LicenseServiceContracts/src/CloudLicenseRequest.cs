/*
 * WCF message contract that sends a user name and password as SOAP headers the receiver is
 * required to process.
 */
using System.ServiceModel;

namespace Talnelio.Common.SPS2007LicenseService
{
    [MessageContract]
    public class CloudLicenseRequest
    {
        [MessageHeader(MustUnderstand = true)]
        public string userName;

        [MessageHeader(MustUnderstand = true)]
        public string passWord;
    }
}
