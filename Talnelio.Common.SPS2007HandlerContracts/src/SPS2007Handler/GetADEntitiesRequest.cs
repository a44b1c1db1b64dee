using System.Collections.Generic;
using System.ServiceModel;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Get AD entities request.
    /// </summary>
    [MessageContract]
    public class GetADEntitiesRequest
    {
        /// <summary>
        /// The trusted domains to read.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public List<TrustedDomainInfo> DomainsToRead;

        /// <summary>
        /// Represents the Username to access the untrusted domain.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string UserName;

        /// <summary>
        /// Represents the Password to access the untrusted domain.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string Password;

        /// <summary>
        /// Indicates whether to disregard disabled AD users while reading the AD entitities.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public bool DisregardDisabledUsers;

        /// <summary>
        /// Indicates the Cache expiry time (in minutes).
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public int CacheExpiryTime;
    }
}
