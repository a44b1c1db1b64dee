/*
 * Holds the inputs of an Active Directory member request as a data contract: credentials, a source
 * domain, further domain names, a site URL and a flag for disabled users.
 */
using System;
using System.Runtime.Serialization;

namespace Talnelio.Common.SPS2007Handler
{
    [DataContract]
    public class GetActiveDirectoryMemberRequest
    {
        [DataMember]
        public String Username { get; set; }
        [DataMember]
        public String Password { get; set; }
        [DataMember]
        public String SrcDomain { get; set; }
        [DataMember]
        public String[] DomainsName { get; set; }
        [DataMember]
        public String SiteUrl { get; set; }
        [DataMember]
        public bool DisregardDisabledUsers { get; set; }
    }
}
