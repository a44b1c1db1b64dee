/*
 * WCF response contract that returns a WarningOrErrorStruct as a required SOAP header.
 */
using System.ServiceModel;

namespace Talnelio.Common.SPS2007LicenseService
{   
    [MessageContract]
    public class SetLSLicenseResponse
    {
        [MessageHeader(MustUnderstand = true)]
        public WarningOrErrorStruct warningAndErrors;
    }
}
