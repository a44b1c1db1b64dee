using System.ServiceModel;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Read domain list request.
    /// </summary>
    [MessageContract]
    public class ReadDomainListRequest
    {
        /// <summary>
        /// Represents the Domain Name.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string DomainName;

        /// <summary>
        /// Represents the User name to access the domain.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string UserName;

        /// <summary>
        /// Represents the password to access the domain.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string Password;
    }
}
