/*
 * WCF message contract that sends license XML and a machine code as required SOAP headers.
 */
using System.ServiceModel;

namespace Talnelio.Common.SPS2007LicenseService
{
    [MessageContract]
    public class SetLSLicenseRequest
    {
        [MessageHeader(MustUnderstand = true)]
        public string lsLicenseXml;

        [MessageHeader(MustUnderstand = true)]
        public string machineCode;
    }
}
