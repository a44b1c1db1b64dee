/*
 * WCF response contract that returns license XML and a machine code as required headers, with
 * warnings and errors carried in the body.
 */
using System.ServiceModel;
using Talnelio.Common.License;

namespace Talnelio.Common.SPS2007LicenseService
{
    [MessageContract]
    public class GetLicenseDetailsResponse
    {
        [MessageHeader(MustUnderstand = true)]
        public string licenseXml;
        
        [MessageBodyMember]
        public WarningOrErrorStruct warningsAndErrorsStruct;

        [MessageHeader(MustUnderstand = true)]
        public string machineCode;
    }
}
