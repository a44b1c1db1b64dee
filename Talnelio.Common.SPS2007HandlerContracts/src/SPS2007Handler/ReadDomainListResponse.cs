using System.Collections.Generic;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Read domain list response.
    /// </summary>
    [System.ServiceModel.MessageContract]
    public class ReadDomainListResponse
    {
        /// <summary>
        /// Domain list of TrustedDomain objects <see cref="TrustedDomain"/>.
        /// </summary>
        /// <value>TrustedDomain objects list.</value>
        [System.ServiceModel.MessageBodyMember]
        public IEnumerable<TrustedDomain> DomainList;
    }
}
