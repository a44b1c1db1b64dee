/*
 * WCF message contract for asking a service to generate a deployer license. Every member except
 * stores travels as a SOAP header marked MustUnderstand, so the receiver has to process each one
 * or fault. The stores list is sent in the message body instead.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Talnelio.Common.Branding;

namespace Talnelio.Common.SPS2007LicenseService
{
    [MessageContract]
    public class GenerateDeployerLicenseRequest
    {
        [MessageHeader(MustUnderstand=true)]
        public string challengeKey;

        [MessageHeader(MustUnderstand = true)]
        public string requester;

        [MessageHeader(MustUnderstand = true)]
        public string issuer;

        [MessageHeader(MustUnderstand = true)]
        public int machineCode;

        [MessageHeader(MustUnderstand = true)]
        public string fileName;

        [MessageBodyMember]
        public List<string> stores;

        [MessageHeader(MustUnderstand = true)]
        public bool isRuleEngineEnabled;

        [MessageHeader(MustUnderstand = true)]
        public DateTime expirationDate;

        [MessageHeader(MustUnderstand = true)]
        public EProductBranding productBranding;
    }
}
