/*
 * Carries Azure connection settings through a data contract: client and tenant ids, three flags,
 * and a certificate held as an object, as raw bytes with a password, or as a thumbprint. No member
 * is checked, so any mix of values, nulls included, is accepted.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;

namespace Talnelio.O365ActiveDirectory.ServiceAndDataContract
{
    [DataContract]
    public class AzureConfigurations
    {
        [DataMember]
        public Boolean UseTalnelioApp { get; set; }

        [DataMember]
        public Boolean IsDelegatedApp { get; set; }
        
        [DataMember]
        public String ClientId { get; set; }

        [DataMember]
        public Boolean UseThumbprint { get; set; }


        [DataMember]
        public X509Certificate2 Certificate { get; set; }

        [DataMember]
        public byte[] CertificateStream { get; set; }

        [DataMember]
        public String CertificatePassword { get; set; }

        [DataMember]
        public String CertificateThumbprint { get; set; }

         [DataMember]
        public String TenantId { get; set; }
    }
}
