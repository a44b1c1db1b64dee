using System;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Represents a trusted domain in a Windows 2003 domain.
    /// </summary>
    [Serializable, System.Runtime.Serialization.DataContract]
    public class TrustedDomainInfo
    {
        /// <summary>
        /// Name of the trust domain.
        /// </summary>
        /// <value>The name of the domain.</value>
        [System.Runtime.Serialization.DataMember]
        public string DomainName { get; set; }

        /// <summary>
        /// Represents the users name to access the domain.
        /// </summary>
        /// <value>The name of the user.</value>
        [System.Runtime.Serialization.DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// Represents the password to access the trusted domain.
        /// </summary>
        /// <value>The password.</value>
        [System.Runtime.Serialization.DataMember]
        public string Password { get; set; }
        
        /// <summary>
        /// Indicates whether to remove the Cache
        /// </summary>
        /// <value><c>true</c> if [delete cache]; otherwise, <c>false</c>.</value>
        [System.Runtime.Serialization.DataMember]
        public bool RemoveCache { get; set; }

        /// <summary>
        /// Holds whether the domain information is cached.
        /// </summary>
        /// <value><c>true</c> if cached; otherwise, <c>false</c>.</value>
        public bool IsCached { get; set; }

        /// <summary>
        /// Holds whether a password is required to access domain.
        /// </summary>
        /// <value><c>true</c> if [password required]; otherwise, <c>false</c>.</value>
        public bool CredentialRequired { get; set; }

        /// <summary>
        /// Holds whether a password is to be remember while creating Impersonation Context
        /// </summary>
        /// <value><c>true</c> if [remember password]; otherwise, <c>false</c>.</value>
        public bool RememberCredential { get; set; }
    }
}
